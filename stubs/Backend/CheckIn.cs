// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// Checking in to a visit and checking it out: the server's time and the user's along-with users
// for the check-in page (the check-in itself is VisitCheckIn in Visits.cs), the products of the
// visit page, seller and depot stock, the sample and gift batches issued to the user
// ("issuedBatches": userId, productId, batchNo, quantity; what is given out is counted from the
// stored check-outs), the check-out of a visit (kept in "visitCheckOuts"; it completes the visit)
// and the details of a completed visit (what its check-out sent).

using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapCheckIn(WebApplication app, Store store)
    {
        // CheckInModel: the server's date and time and the users the user may visit along with.
        app.MapGet("/Visit/VisitCheckIn", (HttpRequest req) => ForUser(store, req, user =>
        {
            var now = DateTime.Now;
            return Ok(new JsonObject
            {
                ["id"] = 0,
                ["date"] = now.ToString("s"),
                ["time"] = now.TimeOfDay.ToString(@"hh\:mm\:ss"),
                ["alongWithUserList"] = List(store.Where("alongWithUsers", "userId", Long(user["userId"]).Value), a => new JsonObject
                {
                    ["value"] = Clone(a["alongWithUserId"]), ["text"] = Clone(a["name"]),
                }),
                ["lat"] = null,
                ["lng"] = null,
                ["isCheckInOnTime"] = null,
                ["isSynchOnTime"] = null,
                ["modifiedBy"] = null,
            });
        }));

        app.MapGet("/VisitDetails/GetProducts", (HttpRequest req) => ForUser(store, req, user => Ok(ProductsData(store, user))));


        // BatchListModel: the batches of the product issued to the user, with what is given out of each.
        app.MapGet("/VisitDetails/GetBatchListByIssuedProductIdAndUserId", (HttpRequest req) => ForUser(store, req, user =>
        {
            if (QueryLong(req, "productId") is not long productId) return Fail(400, "productId is required");
            var userId = Long(user["userId"]).Value;
            return Ok(List(store.Where("issuedBatches", "userId", userId).Where(b => Long(b["productId"]) == productId), b => new JsonObject
            {
                ["value"] = Clone(b["id"]),
                ["text"] = Clone(b["batchNo"]),
                ["quantity"] = Long(b["quantity"]) ?? 0,
                ["distributedStock"] = (long)GivenOut(store, userId, Long(b["id"]).Value),
            }));
        }));

        app.MapPost("/Visit/CheckOutVisit", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var details = (body?["checkOutVisitDetail"] as JsonArray)?.OfType<JsonObject>().ToList();
                if (details == null || details.Count == 0) return Fail(400, "No check-out was sent");
                var userId = Long(user["userId"]).Value;

                // Every check-out is refused or accepted before any is stored.
                var visits = new List<JsonObject>();
                foreach (var detail in details)
                {
                    var visit = store.Find("visits", Long(detail["visitId"]) ?? 0);
                    if (visit == null || OwnPlan(store, user, Long(visit["routePlanId"])) == null) return Fail(404, "Visit not found");
                    if (Long(visit["statusId"]) == Status.Completed) return Fail(409, "The visit is already checked out");
                    if (Long(visit["statusId"]) != Status.PendingForCheckOut) return Fail(409, "The visit is not checked in");
                    if (string.IsNullOrWhiteSpace(Str(detail["mom"]))) return Fail(400, "Minutes of meeting is mandatory");
                    if (((detail["uploadPhotos"] as JsonArray)?.Count ?? 0) > 5) return Fail(400, "Maximum 5 photos can be uploaded");
                    // Samples and gifts are given out of the batches issued to the user, no more than remains of each.
                    var lines = new[] { "sampleProductList", "giftsList" }
                        .SelectMany(k => (detail[k] as JsonArray)?.OfType<JsonObject>() ?? []).ToList();
                    foreach (var batch in lines.GroupBy(l => Long(l["batchId"]) ?? 0))
                    {
                        var issued = store.Where("issuedBatches", "userId", userId).FirstOrDefault(b => Long(b["id"]) == batch.Key);
                        if (issued == null) return Fail(400, "The batch is not issued to you");
                        if (batch.Sum(l => Dec(l["quantity"]) ?? 0) > (Long(issued["quantity"]) ?? 0) - GivenOut(store, userId, batch.Key))
                            return Fail(400, "Quantity should not greater than remaining items");
                    }
                    visits.Add(visit);
                }

                for (var i = 0; i < details.Count; i++)
                {
                    var record = (JsonObject)details[i].DeepClone();
                    record.Remove("id");
                    record["userId"] = userId;
                    record["checkOutTime"] = Clone(record["date"]) ?? Now();
                    store.Add("visitCheckOuts", record);
                    visits[i]["statusId"] = Status.Completed;
                    visits[i]["checkOutDate"] = Clone(record["checkOutTime"]);
                }
                return Ok(Clone(body), "Checked out successfully");
            });
        });

        // CheckOutVisitViewModel: what the visit's check-out sent, and when it was made.
        app.MapGet("/VisitDetails/GetVisitDetails", (HttpRequest req) => Authed(store, req, user =>
        {
            var visit = store.Find("visits", QueryLong(req, "visitId") ?? 0);
            if (visit == null || OwnPlan(store, user, Long(visit["routePlanId"])) == null) return Fail(404, "Visit not found");
            var checkOut = store.Where("visitCheckOuts", "visitId", Long(visit["id"]).Value).LastOrDefault();
            if (checkOut == null) return Fail(404, "The visit is not checked out");
            var answer = (JsonObject)checkOut.DeepClone();
            answer.Remove("id");
            answer.Remove("userId");
            return Ok(answer);
        }));
    }

    /// <summary>How much of an issued batch the user's stored check-outs have given out as samples or gifts.</summary>
    static decimal GivenOut(Store store, long userId, long batchId) =>
        store.Where("visitCheckOuts", "userId", userId)
            .SelectMany(c => new[] { "sampleProductList", "giftsList" }.SelectMany(k => (c[k] as JsonArray)?.OfType<JsonObject>() ?? []))
            .Where(l => Long(l["batchId"]) == batchId)
            .Sum(l => Dec(l["quantity"]) ?? 0);
}
