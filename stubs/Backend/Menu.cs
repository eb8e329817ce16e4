// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// The side menu's own calls: logout, and the user's notifications (seed section "notifications":
// { id, userId, date, description, type, isRead, isConfirm, visitAlongWithId }). A joint-visit
// invite is a notification of type 4; its answer is recorded on the user's notifications that carry
// the invite's visitAlongWithId.

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapMenu(WebApplication app, Store store)
    {
        // Ends the session: the token the call was made with is no longer accepted.
        app.MapPost("/UserApi/Logout", (HttpRequest req) => ForUser(store, req, user =>
        {
            store.RevokeToken(req.Headers.Authorization.ToString());
            return Ok(Clone(user["userId"]), "Logged out");
        }));

        // List<NotificationModel>: the user's notifications grouped by day, newest day and newest first.
        app.MapGet("/Notification/GetNotification", (HttpRequest req) => ForUser(store, req, user =>
            Ok(new JsonArray(store.Where("notifications", "userId", Long(user["userId"]).Value)
                .OrderByDescending(n => Date(n["date"]))
                .GroupBy(n => Date(n["date"])?.Date)
                .Select(g => (JsonNode)new JsonObject
                {
                    ["notificationDate"] = Day(g.Key),
                    ["notificationList"] = List(g, n => new JsonObject
                    {
                        ["id"] = Clone(n["id"]),
                        ["description"] = Clone(n["description"]),
                        ["type"] = Long(n["type"]) ?? 0,
                        ["isConfirm"] = Clone(n["isConfirm"]),
                        ["visitAlongWithId"] = Clone(n["visitAlongWithId"]),
                        ["isRead"] = Bool(n["isRead"]),
                    }),
                }).ToArray()))));

        app.MapPost("/Notification/ReadNotification", (HttpRequest req) => ForUser(store, req, user =>
        {
            long.TryParse(req.Query["notificationId"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id);
            var notification = store.Where("notifications", "userId", Long(user["userId"]).Value).FirstOrDefault(n => Long(n["id"]) == id);
            if (notification == null) return Fail(404, "Notification not found");
            notification["isRead"] = true;
            notification["readOn"] = Now();
            return Ok(id);
        }));

        // VisitAlongWithConfirmationModel { id, isConfirm, lat, lng, modifiedBy }: the user's answer to an invite, given once.
        app.MapPost("/Visit/VisitAlongWithConfirmation", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);

            return Authed(store, req, user =>
            {
                var id = Long(body?["id"]) ?? 0;
                var invites = store.Where("notifications", "userId", Long(user["userId"]).Value)
                    .Where(n => Long(n["type"]) == 4 && Long(n["visitAlongWithId"]) == id).ToList();
                if (invites.Count == 0) return Fail(404, "Invite not found");
                if (body["isConfirm"] is not JsonValue answer || answer.GetValueKind() is not (JsonValueKind.True or JsonValueKind.False))
                    return Fail(400, "isConfirm is required");
                if (invites.Any(n => n["isConfirm"] != null)) return Fail(409, "The invite is already answered");
                foreach (var n in invites)
                {
                    n["isConfirm"] = Bool(answer);
                    n["confirmLat"] = Clone(body["lat"]);
                    n["confirmLng"] = Clone(body["lng"]);
                    n["confirmedOn"] = Now();
                }
                return Ok(id, Bool(answer) ? "Joint visit accepted" : "Joint visit declined");
            });
        });
    }
}
