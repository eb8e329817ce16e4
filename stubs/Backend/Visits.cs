// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// My visits and a route's visit schedule: a month's planned routes, changing or cancelling a
// planned route, its visits, the clients of a route, adding and cancelling a visit, the check-in
// of a trip start or of a visit (VisitCheckIn, shared with the check-in page) and the check-out
// for the day. Planned routes are "routePlans", their visits "visits"; what is sent is kept in
// "routeCheckIns", "visitCheckIns" and "dayCheckOuts".

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapVisits(WebApplication app, Store store)
    {
        app.MapGet("/visit/GetMyVisits", (HttpRequest req) => ForUser(store, req, user =>
        {
            if (!int.TryParse(req.Query["Year"], out var year) || !int.TryParse(req.Query["month"], out var month) || month < 1 || month > 12)
                return Fail(400, "Year and month are required");
            var start = new DateTime(year, month, 1);
            var end = start.AddMonths(1);
            return Ok(List(store.Where("routePlans", "userId", Long(user["userId"]).Value)
                .Where(p => Date(p["fromDate"]) < end && Date(p["toDate"]) >= start)
                .OrderBy(p => Date(p["fromDate"])), p => PlanView(store, p)));
        }));

        app.MapGet("/Visit/GetRouteListByUserId", (HttpRequest req) => ForUser(store, req, user =>
            Results.Json(new Reply(200, "Success", Clone(MyVisitOfflineData(store, user)["routeList"]),
                Str(store.All("warningMessages").FirstOrDefault()?["routeListWarningMessage"]))), "userid"));

        app.MapGet("/Visit/GetCancellationReasons", (HttpRequest req) => Authed(store, req, user =>
            Results.Json(new Reply(200, "Success", List(store.All("cancellationReasons"), DropDown), CancelReasonWarning(store)))));

        app.MapPost("/Visit/UpdateMyVisitRoute", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var plan = OwnPlan(store, user, Long(body?["id"]));
                if (plan == null) return Fail(404, "Route plan not found");
                if (!ReadPlan(store, plan).Editable) return Fail(409, "This route can no longer be changed");
                var route = store.Find("routes", Long(body["routeId"]) ?? 0);
                if (route == null || Long(route["userId"]) != Long(user["userId"])) return Fail(400, "Please select a route");

                // A changed route waits for approval, and its clients become the planned visits.
                var planId = Long(plan["id"]).Value;
                plan["routeId"] = Clone(route["id"]);
                plan["statusId"] = Status.Pending;
                plan["approvalPendingFor"] = "Route change";
                foreach (var visit in store.Where("visits", "routePlanId", planId)
                             .Where(v => Long(v["visitTypeId"]) == VisitType.Assigned && Long(v["statusId"]) == Status.Pending).ToList())
                    store.Section("visits").Remove(visit);
                foreach (var clientId in Longs(route["clientIds"]))
                    store.Add("visits", NewVisit(planId, clientId, null, VisitType.Assigned, false, false));
                return Ok(new JsonArray(PlanView(store, plan)), "Route updated successfully");
            });
        });

        app.MapPost("/Visit/CancelMyVisit", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var plan = OwnPlan(store, user, Long(body?["id"]));
                if (plan == null) return Fail(404, "Route plan not found");
                var reason = Reason(store, Long(body["cancelReasonId"]) ?? Long(body["cancellationReasonId"]));
                if (reason == null) return Fail(400, CancelReasonWarning(store));
                if (!ReadPlan(store, plan).Editable) return Fail(409, "This route can no longer be cancelled");

                // The cancellation waits for approval: "Cancellation pending" in the app.
                plan["cancelledStatus"] = Status.Pending;
                plan["cancelReasonId"] = Clone(reason["id"]);
                plan["approvalPendingFor"] = "Route cancellation";
                return Ok(new JsonArray(PlanView(store, plan)), "Route cancellation sent for approval");
            });
        });

        app.MapGet("/Visit/GetVisitsByRouteId", (HttpRequest req) => Authed(store, req, user =>
        {
            var plan = OwnPlan(store, user, QueryLong(req, "routeId"));
            return plan == null ? Fail(404, "Route plan not found") : Ok(ScheduleView(store, ReadPlan(store, plan)));
        }));

        app.MapGet("/Visit/GetClientsByRouteId", (HttpRequest req) => Authed(store, req, user =>
        {
            var route = store.Find("routes", QueryLong(req, "routeId") ?? 0);
            if (route == null || Long(route["userId"]) != Long(user["userId"])) return Fail(404, "Route not found");
            return Ok(List(Longs(route["clientIds"]).Select(id => store.Find("clients", id)).Where(c => c != null), DropDown));
        }));

        app.MapPost("/Visit/AddOrUpdateVisit", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var plan = OwnPlan(store, user, Long(body?["routeId"]));
                if (plan == null) return Fail(404, "Route plan not found");
                var planId = Long(plan["id"]).Value;
                var typeId = Long(body["visiteTypeId"]) ?? VisitType.UnAssigned;
                JsonObject visit;
                if ((Long(body["visitId"]) ?? 0) > 0)
                {
                    visit = store.Where("visits", "routePlanId", planId).FirstOrDefault(v => Long(v["id"]) == Long(body["visitId"]));
                    if (visit == null) return Fail(404, "Visit not found");
                    if (typeId == VisitType.Cancelled)
                    {
                        var reason = Reason(store, Long(body["cancelReasonId"]));
                        if (reason == null) return Fail(400, CancelReasonWarning(store));
                        if (Long(visit["visitTypeId"]) == VisitType.Cancelled) return Fail(409, "The visit is already cancelled");
                        if (Long(visit["statusId"]) is Status.Completed or Status.PendingForCheckOut)
                            return Fail(409, "A checked-in visit can't be cancelled");
                        visit["statusId"] = Status.Cancelled;
                        visit["cancelReasonId"] = Clone(reason["id"]);
                    }
                    visit["visitTypeId"] = typeId;
                }
                else
                {
                    var read = ReadPlan(store, plan);
                    if (read.Locked || read.Completed) return Fail(409, "Visits can't be added to this route");
                    var client = store.Find("clients", Long(body["clientId"]) ?? 0);
                    var technical = Bool(body["isTechnicalVisit"]);
                    if (client == null && !(technical && !string.IsNullOrWhiteSpace(Str(body["clientName"]))))
                        return Fail(400, technical ? "Please enter client name" : "Please select client");
                    visit = store.Add("visits", NewVisit(planId, client == null ? null : Long(client["id"]),
                        client == null ? Str(body["clientName"]).Trim() : null, typeId, technical, true));
                }
                var shown = store.Find("clients", Long(visit["clientId"]) ?? 0);
                return Ok(new JsonArray(new JsonObject
                {
                    ["bsonId"] = 1,
                    ["visitId"] = Clone(visit["id"]),
                    ["routeId"] = planId,
                    ["visiteTypeId"] = Clone(visit["visitTypeId"]),
                    ["clientId"] = Clone(visit["clientId"]),
                    ["clientName"] = Clone(shown?["name"] ?? visit["clientName"]),
                    ["cancelReasonId"] = Clone(visit["cancelReasonId"]),
                    ["isTechnicalVisit"] = Bool(visit["isTechnicalVisit"]),
                    ["clientAddress"] = Clone(shown?["address"]),
                    ["createdBy"] = Clone(body["createdBy"]),
                    ["modifiedBy"] = Clone(body["modifiedBy"]),
                }));
            });
        });

        app.MapPost("/Visit/VisitCheckIn", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var checkIns = (body?["listOfCheckInModel"] as JsonArray)?.OfType<JsonObject>().ToList();
                if (checkIns == null || checkIns.Count == 0) return Fail(400, "No check-in was sent");
                var userId = Long(user["userId"]).Value;
                var isStartTrip = Bool(body["isStartRoute"]) || Bool(body["isStartTrip"]);

                // Every check-in is refused or accepted before any is stored.
                var targets = new List<(JsonObject CheckIn, JsonObject Plan, JsonObject Visit)>();
                foreach (var checkIn in checkIns)
                {
                    if (isStartTrip)
                    {
                        // A trip start names the planned route by its id.
                        var plan = OwnPlan(store, user, Long(checkIn["id"]));
                        if (plan == null) return Fail(404, "Route plan not found");
                        var read = ReadPlan(store, plan);
                        if (read.Started) return Fail(409, "The trip has already started");
                        if (!read.AllowedToStart) return Fail(409, "This route can't be started");
                        targets.Add((checkIn, plan, null));
                    }
                    else
                    {
                        // A visit check-in names the visit by its id.
                        var visit = store.Find("visits", Long(checkIn["id"]) ?? Long(checkIn["visitId"]) ?? 0);
                        var plan = visit == null ? null : OwnPlan(store, user, Long(visit["routePlanId"]));
                        if (plan == null) return Fail(404, "Visit not found");
                        if (!Bool(plan["isRouteStarted"])) return Fail(409, "Please start the trip first");
                        if (Long(visit["visitTypeId"]) == VisitType.Cancelled) return Fail(409, "The visit is cancelled");
                        if (Long(visit["statusId"]) is Status.Completed or Status.PendingForCheckOut)
                            return Fail(409, "The visit is already checked in");
                        targets.Add((checkIn, plan, visit));
                    }
                }

                JsonObject answer = null;
                foreach (var (checkIn, plan, visit) in targets)
                {
                    var record = (JsonObject)checkIn.DeepClone();
                    record.Remove("id");
                    record["userId"] = userId;
                    record["routePlanId"] = Clone(plan["id"]);
                    foreach (var key in new[] { "latitude", "longitude", "location", "tripTypeId" })
                        record[key] = Clone(body[key]);
                    if (visit == null)
                    {
                        record = store.Add("routeCheckIns", record);
                        plan["isRouteStarted"] = true;
                        plan["routeCheckInDateTime"] = Clone(checkIn["date"]);
                        plan["routeCheckInId"] = Clone(record["id"]);
                    }
                    else
                    {
                        record["visitId"] = Clone(visit["id"]);
                        record = store.Add("visitCheckIns", record);
                        visit["statusId"] = Status.PendingForCheckOut;
                        visit["visitDate"] = Clone(checkIn["date"]);
                        visit["isLateEntry"] = checkIn["isCheckInOnTime"] is JsonValue onTime && onTime.GetValueKind() == JsonValueKind.False;
                        visit["isOfflineEntry"] = checkIn["isSynchOnTime"] is JsonValue inTime && inTime.GetValueKind() == JsonValueKind.False;
                    }
                    answer = new JsonObject
                    {
                        ["id"] = Clone(visit?["id"] ?? plan["id"]),
                        ["visitId"] = Clone(visit?["id"]),
                        ["checkinat"] = Clone(record["id"]),
                        ["routeCheckInId"] = Clone(plan["routeCheckInId"]) ?? 0,
                        ["date"] = Clone(checkIn["date"]),
                        ["time"] = Clone(checkIn["time"]),
                        ["alongWithUserList"] = Clone(checkIn["alongWithUserList"]),
                        ["lat"] = Clone(checkIn["lat"]),
                        ["lng"] = Clone(checkIn["lng"]),
                        ["isCheckInOnTime"] = Clone(checkIn["isCheckInOnTime"]),
                        ["isSynchOnTime"] = Clone(checkIn["isSynchOnTime"]),
                        ["modifiedBy"] = Clone(checkIn["modifiedBy"]),
                    };
                }
                return Ok(answer, isStartTrip ? "Trip started" : "Checked in successfully");
            });
        });

        app.MapPost("/Visit/CheckOutForTheDay", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var plan = OwnPlan(store, user, Long(body?["mtpDetailId"]));
                if (plan == null) return CheckOutRefused(404, "Route plan not found");
                if (!Bool(plan["isRouteStarted"])) return CheckOutRefused(409, "The trip has not started");
                var day = (Date(body["checkOutTime"]) ?? DateTime.Now).Date;
                var planId = Long(plan["id"]).Value;
                if (store.Where("dayCheckOuts", "routePlanId", planId).Any(c => Date(c["checkOutTime"])?.Date == day))
                    return CheckOutRefused(409, "You have already checked out for the day");
                var record = (JsonObject)body.DeepClone();
                record.Remove("basonId");
                record.Remove("mtpDetailId");
                record["routePlanId"] = planId;
                record["userId"] = Clone(user["userId"]);
                record["checkOutTime"] ??= Now();
                record = store.Add("dayCheckOuts", record);
                return Ok(Clone(record["id"]), "Checked out successfully");
            });
        });
    }

    /// <summary>A refusal whose data is the long the app reads from this call (null would not read as one).</summary>
    static IResult CheckOutRefused(int statusCode, string message) => Results.Json(new Reply(statusCode, message, 0, null));

    /// <summary>The user's own planned route of that id, or null.</summary>
    static JsonObject OwnPlan(Store store, JsonObject user, long? planId) =>
        planId == null ? null : store.Where("routePlans", "userId", Long(user["userId"]).Value).FirstOrDefault(p => Long(p["id"]) == planId);

    static JsonObject Reason(Store store, long? reasonId) =>
        reasonId is null or 0 ? null : store.Find("cancellationReasons", reasonId.Value);

    static string CancelReasonWarning(Store store) =>
        Str(store.All("warningMessages").FirstOrDefault()?["cancellationReasonWarningMessage"]) ?? "Please select a cancellation reason";

    /// <summary>A visit still to be made, as the seed's visits are kept.</summary>
    static JsonObject NewVisit(long planId, long? clientId, string clientName, long typeId, bool technical, bool added) => new()
    {
        ["routePlanId"] = planId,
        ["clientId"] = clientId,
        ["clientName"] = clientName,
        ["visitTypeId"] = typeId,
        ["statusId"] = Status.Pending,
        ["visitDate"] = null,
        ["isTechnicalVisit"] = technical,
        ["isAddedVisit"] = added,
        ["isLateEntry"] = false,
        ["isOfflineEntry"] = false,
        ["cancelReasonId"] = null,
    };
}
