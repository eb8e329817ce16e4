// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// Expenses: the modes of transport, a user's expense list, one expense (of a planned route or by
// its id) and adding one. An expense record is { id, userId, routePlanId, reasonTitle, totalAmount,
// expenseDate, statusId, modeOfTransportId } as seeded, and an added one also keeps its remark,
// its six fares and its legs ({ transportModeId, distance, fare }). A seeded record has no legs:
// it reads as one leg of its mode whose fare is the whole total.

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    /// <summary>The six fares of an expense header besides its legs, by their wire names.</summary>
    static readonly string[] ExpenseFares = ["headQuarterFare", "ex_HeadQuarterFare", "outStanding", "misc", "phone", "other"];

    static void MapExpenses(WebApplication app, Store store)
    {
        app.MapGet("/VisitExpenses/GetMOT", (HttpRequest req) => Authed(store, req, user =>
            Ok(List(store.All("transportModes"), DropDown))));

        app.MapGet("/VisitExpenses/GetExpensesList", (HttpRequest req) => ForUser(store, req, user =>
            Ok(List(store.Where("expenses", "userId", Long(user["userId"]).Value)
                    .OrderByDescending(e => Date(e["expenseDate"])).ThenByDescending(e => Long(e["id"])),
                e => new JsonObject
                {
                    ["expensesID"] = Clone(e["id"]),
                    ["reasonTitle"] = Clone(e["reasonTitle"]),
                    ["totalAmount"] = (Dec(e["totalAmount"]) ?? 0).ToString(CultureInfo.InvariantCulture),
                    ["expenseDate"] = Clone(e["expenseDate"]),
                    ["statusType"] = Status.Name(Long(e["statusId"])),
                }))));

        app.MapGet("/VisitExpenses/GetExpensesByRouteId", (HttpRequest req) => Authed(store, req, user =>
        {
            var userId = Long(user["userId"]).Value;
            long.TryParse(req.Query["routeId"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var routeId);
            long.TryParse(req.Query["ExpensesId"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var expensesId);
            JsonObject expense;
            if (expensesId != 0)
            {
                expense = store.Find("expenses", expensesId);
                if (expense == null) return Fail(404, "Expense not found");
            }
            else if (routeId != 0)
            {
                var plan = store.Find("routePlans", routeId);
                if (plan == null) return Fail(404, "Route not found");
                if (Long(plan["userId"]) != userId) return Fail(403, "Forbidden");
                expense = store.Where("expenses", "routePlanId", routeId).FirstOrDefault();
                if (expense == null) return Ok(null, "No expense added for this route");
            }
            else return Fail(400, "routeId or ExpensesId is required");
            return Long(expense["userId"]) != userId ? Fail(403, "Forbidden") : Ok(ExpenseView(store, expense));
        }));

        app.MapPost("/VisitExpenses/AddVisitExpenses", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);

            return Authed(store, req, user =>
            {
                var headers = (body?["visitExpensesList"] as JsonArray)?.OfType<JsonObject>().ToList();
                if (headers == null || headers.Count == 0) return Fail(400, "No expense to add");
                // every header is checked before any is stored, so a refused call stores nothing
                var checkedHeaders = new List<(JsonObject Header, JsonObject Existing, JsonArray Legs)>();
                foreach (var h in headers)
                {
                    var refusal = CheckExpense(store, user, h, out var existing, out var legs);
                    if (refusal != null) return refusal;
                    checkedHeaders.Add((h, existing, legs));
                }
                var stored = new List<JsonObject>();
                foreach (var (h, existing, legs) in checkedHeaders)
                {
                    var record = existing ?? new JsonObject();
                    record["userId"] = Clone(user["userId"]);
                    record["routePlanId"] = (Long(h["routeId"]) ?? 0) == 0 ? null : Long(h["routeId"]);
                    record["reasonTitle"] = Str(h["reasonTitle"]).Trim();
                    record["expenseDate"] = Str(h["date"]);
                    record["statusId"] = Status.Pending;
                    record["modeOfTransportId"] = Clone(legs[0]["transportModeId"]);
                    record["remark"] = Str(h["remark"]);
                    foreach (var fare in ExpenseFares) record[fare] = Dec(h[fare]);
                    record["legs"] = legs;
                    record["totalAmount"] = legs.Sum(l => Dec(l["fare"]) ?? 0) + ExpenseFares.Sum(f => Dec(h[f]) ?? 0);
                    stored.Add(existing == null ? store.Add("expenses", record) : record);
                }
                return Ok(new JsonObject
                {
                    ["bsonId"] = Clone(body["bsonId"]),
                    ["visitExpensesList"] = List(stored, e => ExpenseView(store, e)),
                }, "Expense added successfully");
            });
        });
    }

    /// <summary>
    /// Refuses a header that lacks its date, reason or legs, has a leg without its mode, distance or
    /// fare or with a mode twice, or names another user's route or a route whose
    /// expense is already approved or pending; a route's rejected expense is handed back to be
    /// replaced.
    /// </summary>
    static IResult CheckExpense(Store store, JsonObject user, JsonObject h, out JsonObject existing, out JsonArray legs)
    {
        existing = null;
        var read = legs = new JsonArray();
        var userId = Long(user["userId"]).Value;
        if ((Long(h["userId"]) ?? userId) != userId) return Fail(403, "Forbidden");
        if (Date(h["date"]) == null) return Fail(400, "Please select date");
        if (string.IsNullOrWhiteSpace(Str(h["reasonTitle"]))) return Fail(400, "Please mention reason");
        var details = (h["expensesDetailsList"] as JsonArray)?.OfType<JsonObject>().ToList();
        if (details == null || details.Count == 0) return Fail(400, "Minimum one expense is required");
        foreach (var d in details)
        {
            var mode = store.Find("transportModes", Long(d["transportModeId"]) ?? 0);
            if (mode == null || Dec(d["distance"]) == null || Dec(d["fare"]) == null) return Fail(400, "All fields are mandatory");
            if (read.Any(l => Long(l["transportModeId"]) == Long(mode["id"]))) return Fail(400, "Already added");
            read.Add(new JsonObject { ["transportModeId"] = Clone(mode["id"]), ["distance"] = Dec(d["distance"]), ["fare"] = Dec(d["fare"]) });
        }

        var routeId = Long(h["routeId"]) ?? 0;
        if (routeId != 0)
        {
            var plan = store.Find("routePlans", routeId);
            if (plan == null) return Fail(404, "Route not found");
            if (Long(plan["userId"]) != userId) return Fail(403, "Forbidden");
            existing = store.Where("expenses", "routePlanId", routeId).FirstOrDefault();
            if (existing != null && Long(existing["statusId"]) is Status.Approved or Status.Pending)
                return Fail(409, "Expenses is already added");
        }
        return null;
    }

    /// <summary>VisitExpensesHeaderViewModel of a stored expense.</summary>
    static JsonObject ExpenseView(Store store, JsonObject e)
    {
        var legs = e["legs"] as JsonArray ?? new JsonArray(new JsonObject
        {
            ["transportModeId"] = Clone(e["modeOfTransportId"]), ["distance"] = null, ["fare"] = Clone(e["totalAmount"]),
        });
        var view = new JsonObject
        {
            ["routeId"] = Long(e["routePlanId"]) ?? 0,
            ["id"] = Clone(e["id"]),
            ["userId"] = Clone(e["userId"]),
            ["date"] = Clone(e["expenseDate"]),
        };
        foreach (var fare in ExpenseFares) view[fare] = Clone(e[fare]);
        view["createdBy"] = Clone(e["userId"]);
        view["modifiedBy"] = null;
        view["statusId"] = Clone(e["statusId"]);
        view["remark"] = Clone(e["remark"]);
        view["reasonTitle"] = Clone(e["reasonTitle"]);
        view["expensesDetailsList"] = List(legs.OfType<JsonObject>(), l => new JsonObject
        {
            ["transportModeId"] = Clone(l["transportModeId"]),
            ["distance"] = Clone(l["distance"]),
            ["fare"] = Clone(l["fare"]),
            ["mode"] = Clone(store.Find("transportModes", Long(l["transportModeId"]) ?? 0)?["name"]),
        });
        return view;
    }
}
