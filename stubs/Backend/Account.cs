// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
// Registration, and the forgotten-password steps: a one-time code is made for the user and kept on
// the user's record (the real service sends it by message; here it is printed to the console),
// checked, and the password is then reset.

using System.Security.Cryptography;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapAccount(WebApplication app, Store store)
    {
        app.MapPost("/UserApi/Registration", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            lock (store.Sync)
            {
                string userId = Str(body?["userId"]), userName = Str(body?["userName"]), email = Str(body?["emailId"]);
                if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(email))
                    return Fail(400, "User id, user name and e-mail are required");
                // The app reads data as a number, so a refusal carries 0 rather than null.
                if (store.All("registrations").Any(r => string.Equals(Str(r["userId"]), userId.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Results.Json(new Reply(409, "This user id is already registered", 0L, null));
                var record = store.Add("registrations", new JsonObject
                {
                    ["userId"] = userId.Trim(),
                    ["userName"] = userName,
                    ["emailId"] = email,
                    ["date"] = Now(),
                });
                return Ok(JsonValue.Create(Long(record["id"])), "Registered");
            }
        });

        app.MapPost("/UserApi/SendOTP", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            lock (store.Sync)
            {
                var userName = Str(body?["userName"]);
                var user = UserByName(store, userName);
                if (user == null)
                    return Fail(404, "Invalid Username");
                var otp = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                user["otp"] = otp;
                user["otpValidated"] = false;
                Console.WriteLine($"OTP for {Str(user["userName"])}: {otp}");
                return Ok(new JsonObject { ["userName"] = Str(user["userName"]), ["otpType"] = Clone(body["otpType"]), ["isValidUser"] = true }, "OTP sent");
            }
        });

        app.MapPost("/UserApi/ValidateOTP", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            lock (store.Sync)
            {
                var user = UserByName(store, Str(body?["userId"]));
                var otp = Str(body?["otp"]);
                if (user == null || otp == null || Str(user["otp"]) != otp.Trim())
                    return Fail(400, "Invalid OTP");
                user["otpValidated"] = true;
                return Ok(new JsonObject { ["userId"] = Str(body["userId"]), ["otp"] = otp, ["isValidOTP"] = true }, "OTP validated");
            }
        });

        app.MapPost("/UserApi/ResetPassword", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            lock (store.Sync)
            {
                var user = UserByName(store, Str(body?["userName"]));
                var password = Str(body?["password"]);
                if (user == null || !Bool(user["otpValidated"]))
                    return Fail(400, "Please validate the OTP first");
                if (string.IsNullOrEmpty(password))
                    return Fail(400, "Password is required");
                user["password"] = password;
                user.Remove("otp");
                user["otpValidated"] = false;
                return Ok(new JsonObject { ["userName"] = Str(user["userName"]), ["password"] = null }, "Password reset");
            }
        });
    }

    /// <summary>The user whose user name matches, ignoring case, as login matches it.</summary>
    static JsonObject UserByName(Store store, string userName) => userName == null ? null : store.All("users")
        .FirstOrDefault(u => string.Equals(Str(u["userName"]), userName.Trim(), StringComparison.OrdinalIgnoreCase));

}
