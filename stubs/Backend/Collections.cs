// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// Collections: payments a user received from a direct client against one of its invoices. Stored
// in "collections" as { id, userId, clientId, invoiceId, receivedDate, modeOfPaymentId, amount,
// clearanceDate, transactionNo }; each one lowers its invoice's outstandingAmount ("invoices":
// { id, clientId, invoiceNo, invoiceDate, orderAmount, outstandingAmount }).

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    /// <summary>Rows of the collections list the app asks for at a time (it asks for page 1).</summary>
    const int CollectionsPageSize = 20;

    static void MapCollections(WebApplication app, Store store)
    {
        app.MapPost("/Collection/GetCollectionsByUserId", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var userId = Long(user["userId"]).Value;
                if (Long(body?["userId"]) != userId) return Fail(403, "Forbidden");
                var page = Math.Max(1, Long(body["pagingParameterViewModel"]?["pageNumber"]) ?? 1);
                return Ok(List(store.Where("collections", "userId", userId)
                    .OrderByDescending(c => Long(c["id"]))
                    .Skip((int)(page - 1) * CollectionsPageSize).Take(CollectionsPageSize),
                    c => CollectionView(store, c)));
            });
        });

        app.MapGet("/Collection/GetModeOfPayment", (HttpRequest req) => Authed(store, req, user =>
            Ok(List(store.All("paymentModes"), m => new JsonObject
            {
                ["value"] = Clone(m["id"]),
                ["text"] = Clone(m["name"]),
                ["isClearanceDate"] = Bool(m["isClearanceDate"]),
            }))));

        app.MapGet("/Collection/GetInvoicesListByClientId", (HttpRequest req) => Authed(store, req, user =>
        {
            if (!long.TryParse(req.Query["clientId"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var clientId))
                return Fail(400, "clientId is required");
            if (!ClientsOf(store, user).Any(c => Long(c["id"]) == clientId)) return Fail(404, "Client not found");
            return Ok(List(store.Where("invoices", "clientId", clientId).Where(i => (Dec(i["outstandingAmount"]) ?? 0) > 0),
                i => new JsonObject { ["value"] = Clone(i["id"]), ["text"] = Clone(i["invoiceNo"]) }));
        }));

        app.MapPost("/Collection/AddCollection", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return ForUser(store, req, user =>
            {
                var items = (body?["collectionList"] as JsonArray)?.OfType<JsonObject>().ToList();
                if (items == null || items.Count == 0) return Fail(400, "No collection to add");
                // Every record is checked before any is stored, so a refused call stores nothing.
                var outstanding = new Dictionary<long, decimal>();
                foreach (var item in items)
                {
                    var client = ClientsOf(store, user).FirstOrDefault(c => Long(c["id"]) == Long(item["clientId"]));
                    if (client == null || !Bool(client["isDirectClient"])) return Fail(400, "Select a direct client of yours");
                    var invoice = store.Find("invoices", Long(item["invoiceNo"]) ?? 0);
                    if (invoice == null || Long(invoice["clientId"]) != Long(client["id"])) return Fail(400, "The invoice is not the client's");
                    var received = Date(item["receivedDate"]);
                    if (received == null || received > DateTime.Now) return Fail(400, "The received date can't be in the future");
                    var mode = store.Find("paymentModes", Long(item["modeofPaymentId"]) ?? 0);
                    if (mode == null) return Fail(400, "Select a mode of payment");
                    if (Bool(mode["isClearanceDate"]) && Date(item["clearanceDate"]) == null) return Fail(400, "A clearance date is required");
                    if (string.IsNullOrWhiteSpace(Str(item["transactionNo"]))) return Fail(400, "The transaction number is required");
                    var amount = Dec(item["amount"]) ?? 0;
                    if (amount <= 0) return Fail(400, "The amount must be above 0");
                    var id = Long(invoice["id"]).Value;
                    var left = (outstanding.TryGetValue(id, out var o) ? o : Dec(invoice["outstandingAmount"]) ?? 0) - amount;
                    if (left < 0) return Fail(400, "The amount is more than the invoice's outstanding amount");
                    outstanding[id] = left;
                }
                foreach (var item in items)
                {
                    var mode = store.Find("paymentModes", Long(item["modeofPaymentId"]).Value);
                    store.Add("collections", new JsonObject
                    {
                        ["userId"] = Clone(user["userId"]),
                        ["clientId"] = Clone(item["clientId"]),
                        ["invoiceId"] = Clone(item["invoiceNo"]),
                        ["receivedDate"] = Clone(item["receivedDate"]),
                        ["modeOfPaymentId"] = Clone(item["modeofPaymentId"]),
                        ["amount"] = Clone(item["amount"]),
                        ["clearanceDate"] = Bool(mode["isClearanceDate"]) ? Clone(item["clearanceDate"]) : null,
                        ["transactionNo"] = Str(item["transactionNo"]).Trim(),
                    });
                }
                foreach (var (id, left) in outstanding) store.Find("invoices", id)["outstandingAmount"] = left;
                return Ok(Clone(items[0]), "Collection added");
            });
        });
    }

    /// <summary>CollectionModel: one row of the collections list.</summary>
    static JsonNode CollectionView(Store store, JsonObject c)
    {
        var client = store.Find("clients", Long(c["clientId"]) ?? 0);
        var id = Long(c["id"]).Value;
        return new JsonObject
        {
            ["id"] = id,
            ["name"] = Clone(client?["name"]),
            ["invoiceNo"] = Clone(store.Find("invoices", Long(c["invoiceId"]) ?? 0)?["invoiceNo"]),
            ["date"] = Clone(c["receivedDate"]),
            ["amount"] = Clone(c["amount"]),
            ["transactionNo"] = Clone(c["transactionNo"]),
            ["collectionId"] = id.ToString(CultureInfo.InvariantCulture),
            ["clientId"] = Clone(c["clientId"]),
            ["userId"] = Clone(c["userId"]),
            ["clientName"] = Clone(client?["name"]),
            ["address"] = Clone(client?["address"]),
            ["collectionNo"] = id.ToString(CultureInfo.InvariantCulture),
        };
    }

}
