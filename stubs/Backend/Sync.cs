// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// The upload of offline work when the network comes back: most queues are sent through the calls
// of their own parts (Visits.cs, Orders.cs, Expenses.cs, Leads.cs, Collections.cs, Returns.cs);
// a visit added offline comes here with its check-in and check-out in one body
// (AddOffLineVisitDetails). The visit is added to "visits" of its planned route, its check-in to
// "visitCheckIns" and its check-out to "visitCheckOuts".

using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapSync(WebApplication app, Store store)
    {
        app.MapPost("/OfflineData/AddOffLineVisitDetails", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var plan = OwnPlan(store, user, Long(body?["routeId"]));
                if (plan == null) return Fail(404, "Route plan not found");
                var read = ReadPlan(store, plan);
                if (read.Locked || read.Completed) return Fail(409, "Visits can't be added to this route");
                var technical = Bool(body["isTechnicalVisit"]);
                var client = Long(body["clientId"]) is long clientId ? store.Find("clients", clientId) : null;
                if (client == null && !(technical && Long(body["clientId"]) == null && !string.IsNullOrWhiteSpace(Str(body["clientName"]))))
                    return Fail(400, technical ? "Please enter client name" : "Please select client");
                var cancelled = Long(body["cancelReasonId"]) != null;
                var reason = Reason(store, Long(body["cancelReasonId"]));
                if (cancelled && reason == null) return Fail(400, CancelReasonWarning(store));
                var checkedIn = !cancelled && Date(body["date"]) != null;
                if (checkedIn && !read.Started) return Fail(409, "Please start the trip first");

                var planId = Long(plan["id"]).Value;
                var visit = store.Add("visits", NewVisit(planId, client == null ? null : Long(client["id"]),
                    client == null ? Str(body["clientName"]).Trim() : null, cancelled ? VisitType.Cancelled : VisitType.UnAssigned, technical, true));
                if (cancelled)
                {
                    visit["statusId"] = Status.Cancelled;
                    visit["cancelReasonId"] = Clone(reason["id"]);
                }
                else if (checkedIn)
                {
                    store.Add("visitCheckIns", new JsonObject
                    {
                        ["userId"] = Clone(user["userId"]),
                        ["routePlanId"] = planId,
                        ["visitId"] = Clone(visit["id"]),
                        ["date"] = Clone(body["date"]),
                        ["alongWithUserList"] = Clone(body["alongWithUserList"]),
                        ["lat"] = Clone(body["lat"]),
                        ["lng"] = Clone(body["lng"]),
                        ["isCheckInOnTime"] = Clone(body["isCheckInOnTime"]),
                        ["isSynchOnTime"] = Clone(body["isSynchOnTime"]),
                        ["modifiedBy"] = Clone(body["modifiedBy"]),
                    });
                    visit["statusId"] = Status.PendingForCheckOut;
                    visit["visitDate"] = Clone(body["date"]);
                    visit["isLateEntry"] = IsSentFalse(body["isCheckInOnTime"]);
                    visit["isOfflineEntry"] = IsSentFalse(body["isSynchOnTime"]);
                    if (Date(body["checkOutTime"]) != null)
                    {
                        var checkOut = new JsonObject { ["date"] = Clone(body["checkOutTime"]) };
                        foreach (var key in new[] { "isCheckOutOnTime", "isCheckOutSynchOnTime", "stockDetailsList", "orderItemsList", "orderDetailsList",
                                     "discussedItemList", "sampleProductList", "giftsList", "mom", "uploadPhotos", "followUpDate", "modifiedBy" })
                            checkOut[key] = Clone(body[key]);
                        KeepCheckOut(store, user, visit, checkOut);
                    }
                }
                var answer = (JsonObject)body.DeepClone();
                answer["clientName"] = Clone(client?["name"] ?? visit["clientName"]);
                return Ok(answer, "Visit details synced successfully");
            });
        });
    }

    /// <summary>Keeps a visit's check-out in "visitCheckOuts" and marks the visit completed.</summary>
    static void KeepCheckOut(Store store, JsonObject user, JsonObject visit, JsonObject checkOut)
    {
        checkOut.Remove("visitId");
        checkOut["visitId"] = Clone(visit["id"]);
        checkOut["userId"] = Clone(user["userId"]);
        checkOut["routePlanId"] = Clone(visit["routePlanId"]);
        checkOut["date"] ??= Now();
        store.Add("visitCheckOuts", checkOut);
        visit["statusId"] = Status.Completed;
        visit["checkOutTime"] = Clone(checkOut["date"]);
    }

    static bool IsSentFalse(JsonNode node) => node is JsonValue v && v.GetValueKind() == JsonValueKind.False;
}
