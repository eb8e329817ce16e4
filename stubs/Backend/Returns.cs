// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// Returns: "invoices" (ids 1-99 here: a client, a seller and the product batches dispatched on it,
// items [{ productId, batchId, batchNo, dispatchedQuantity }]), "returns" (a user's return of
// invoiced batches, items [{ productId, batchId, quantity, reasonId }]) and "returnReasons". What
// remains returnable on an invoice's batch is what was dispatched less what live (not rejected or
// cancelled) returns of that invoice took back.

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapReturns(WebApplication app, Store store)
    {
        app.MapGet("/ReturnOrder/GetReturnOrdersByStatusIdAndUserId", (HttpRequest req) => ForUser(store, req, user =>
        {
            var statusId = QueryLong(req, "statusId");
            return Ok(List(store.Where("returns", "userId", Long(user["userId"]).Value)
                    .Where(r => statusId == null || Long(r["statusId"]) == statusId)
                    .OrderByDescending(r => Date(r["returnOrderDate"])).ThenByDescending(r => Long(r["id"])),
                r => ReturnRowView(store, r)));
        }));

        app.MapGet("/ReturnOrder/GetReturnOrderDetailsByReturnOrderId", (HttpRequest req) => Authed(store, req, user =>
        {
            var ret = store.Find("returns", QueryLong(req, "returnOrderId") ?? 0);
            if (ret == null) return Fail(404, "Return order not found");
            return Ok(List(ReturnItems(ret), i => new JsonObject
            {
                ["itemId"] = Clone(i["productId"]),
                ["itemName"] = Clone(store.Find("products", Long(i["productId"]) ?? 0)?["name"]),
                ["batchId"] = Clone(i["batchId"]),
                ["quantity"] = Clone(i["quantity"]),
            }));
        }));

        app.MapGet("/ReturnOrder/GetReturnReasonList", (HttpRequest req) => Authed(store, req, user =>
            Ok(List(store.All("returnReasons"), r => new JsonObject { ["value"] = Clone(r["id"]), ["text"] = Clone(r["name"]) }))));

        app.MapGet("/Invoice/GetInvoiceListByClientIdAndSellerId", (HttpRequest req) => Authed(store, req, user =>
        {
            long? clientId = QueryLong(req, "clientId"), sellerId = QueryLong(req, "sellerId");
            if (clientId == null || sellerId == null) return Fail(400, "clientId and sellerId are required");
            return Ok(List(store.All("invoices").Where(i => Long(i["clientId"]) == clientId && Long(i["sellerId"]) == sellerId)
                    .OrderByDescending(i => Date(i["invoiceDate"])),
                i => new JsonObject { ["value"] = Clone(i["id"]), ["text"] = Clone(i["invoiceNo"]) }));
        }));

        app.MapGet("/Product/GetProductListByInvoiceId", (HttpRequest req) => Authed(store, req, user =>
        {
            var invoice = store.Find("invoices", QueryLong(req, "invoiceId") ?? 0);
            if (invoice == null) return Fail(404, "Invoice not found");
            return Ok(List(ReturnInvoiceLines(invoice).Select(i => Long(i["productId"]) ?? 0).Distinct()
                    .Select(id => store.Find("products", id)).Where(p => p != null),
                p => new JsonObject { ["value"] = Clone(p["id"]), ["text"] = Clone(p["name"]), ["divisionId"] = Clone(p["divisionId"]) }));
        }));

        app.MapGet("/Product/GetProductBatchesByProductIdAndInvoiceId", (HttpRequest req) => Authed(store, req, user =>
        {
            var invoice = store.Find("invoices", QueryLong(req, "invoiceId") ?? 0);
            if (invoice == null) return Fail(404, "Invoice not found");
            var productId = QueryLong(req, "productId");
            return Ok(List(ReturnInvoiceLines(invoice).Where(i => Long(i["productId"]) == productId), i =>
            {
                decimal dispatched = Dec(i["dispatchedQuantity"]) ?? 0, returned = ReturnedOfLine(store, invoice, i);
                return new JsonObject
                {
                    ["value"] = Clone(i["batchId"]),
                    ["text"] = Clone(i["batchNo"]),
                    ["quantity"] = (long)(dispatched - returned),
                    ["distributedStock"] = (long)dispatched,
                    ["dispatchedQuantity"] = dispatched,
                    ["batchQuantity"] = dispatched,
                    ["returnQuantity"] = returned,
                };
            }));
        }));

        app.MapPost("/ReturnOrder/AddReturnOrder", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user => AddReturn(store, user, body));
        });
    }

    static IEnumerable<JsonObject> ReturnInvoiceLines(JsonObject invoice) => (invoice["items"] as JsonArray)?.OfType<JsonObject>() ?? [];

    static IEnumerable<JsonObject> ReturnItems(JsonObject ret) => (ret["items"] as JsonArray)?.OfType<JsonObject>() ?? [];

    /// <summary>What live returns of the invoice took back of one of its lines (same product and batch).</summary>
    static decimal ReturnedOfLine(Store store, JsonObject invoice, JsonObject line) =>
        store.Where("returns", "invoiceId", Long(invoice["id"]) ?? 0)
            .Where(r => Long(r["statusId"]) is not (Status.Rejected or Status.Cancelled))
            .SelectMany(ReturnItems)
            .Where(i => Long(i["productId"]) == Long(line["productId"]) && Long(i["batchId"]) == Long(line["batchId"]))
            .Sum(i => Dec(i["quantity"]) ?? 0);

    /// <summary>ReturnOrderListViewModel.</summary>
    static JsonNode ReturnRowView(Store store, JsonObject r)
    {
        var user = store.User(Long(r["userId"]) ?? 0);
        return new JsonObject
        {
            ["id"] = Clone(r["id"]),
            ["clientName"] = Clone(store.Find("clients", Long(r["clientId"]) ?? 0)?["name"]),
            ["returnOrderDate"] = Day(Date(r["returnOrderDate"])),
            ["sellerName"] = Clone(store.Find("sellers", Long(r["sellerId"]) ?? 0)?["name"]),
            ["isDivisionRequest"] = Bool(store.Find("sellers", Long(r["sellerId"]) ?? 0)?["isWellalor"]),
            ["createdBy"] = Clone(store.User(Long(r["createdBy"]) ?? 0)?["fullName"]),
            ["salesExecutiveName"] = Clone(user?["fullName"]),
            ["statusName"] = Status.Name(Long(r["statusId"])),
        };
    }

    /// <summary>
    /// Stores a return of the token's user with status 13 (pending for approval). Refuses an
    /// unknown client or seller, no lines, an invoice not of that client and seller, a line not on
    /// the invoice, and more of a batch than remains on the invoice.
    /// </summary>
    static IResult AddReturn(Store store, JsonObject user, JsonObject body)
    {
        if (body == null) return Fail(400, "Invalid return order");
        long clientId = Long(body["clientId"]) ?? 0, sellerId = Long(body["sellerId"]) ?? 0, invoiceId = Long(body["invoiceId"]) ?? 0;
        if (store.Find("clients", clientId) == null) return Fail(400, "Client not found");
        if (store.Find("sellers", sellerId) == null) return Fail(400, "Seller not found");
        var lines = (body["productList"] as JsonArray)?.OfType<JsonObject>().ToList() ?? [];
        if (lines.Count == 0) return Fail(400, "Minimum one item need to be added");
        if (lines.Any(l => store.Find("products", Long(l["productId"]) ?? 0) == null || (Dec(l["quantity"]) ?? 0) <= 0))
            return Fail(400, "Each item needs a product and a quantity");

        JsonObject invoice = null;
        if (invoiceId != 0)
        {
            invoice = store.Find("invoices", invoiceId);
            if (invoice == null || Long(invoice["clientId"]) != clientId || Long(invoice["sellerId"]) != sellerId)
                return Fail(400, "Invoice not found for this client and seller");
            foreach (var batch in lines.GroupBy(l => (Product: Long(l["productId"]), Batch: Long(l["batchNo"]))))
            {
                var line = ReturnInvoiceLines(invoice).FirstOrDefault(i => Long(i["productId"]) == batch.Key.Product && Long(i["batchId"]) == batch.Key.Batch);
                if (line == null) return Fail(400, "Product or batch not on the invoice");
                var remaining = (Dec(line["dispatchedQuantity"]) ?? 0) - ReturnedOfLine(store, invoice, line);
                if (batch.Sum(l => Dec(l["quantity"]) ?? 0) > remaining)
                    return Fail(400, $"Return quantity can't be greater than remaining quantity ( {remaining.ToString(CultureInfo.InvariantCulture)} )");
            }
        }

        var userId = Long(user["userId"]).Value;
        var ret = store.Add("returns", new JsonObject
        {
            ["userId"] = userId,
            ["clientId"] = clientId,
            ["sellerId"] = sellerId,
            ["distributorId"] = Long(body["distributorId"]),
            ["invoiceId"] = invoice == null ? null : invoiceId,
            ["statusId"] = Status.PendingForApproval,
            ["returnOrderDate"] = Now(),
            ["isWellalor"] = Bool(body["isWellalor"]),
            ["createdBy"] = userId,
            ["items"] = List(lines, l => new JsonObject
            {
                ["productId"] = Long(l["productId"]),
                ["batchId"] = Long(l["batchNo"]),
                ["quantity"] = Dec(l["quantity"]),
                ["reasonId"] = Long(l["reasonOfReturnId"]),
            }),
        });
        return Ok(new JsonArray(ReturnOrderView(store, ret)), "Return order added successfully");
    }

    /// <summary>AddReturnOrderViewModel of a stored return.</summary>
    static JsonNode ReturnOrderView(Store store, JsonObject r) => new JsonObject
    {
        ["returnOrderId"] = Clone(r["id"]),
        ["id"] = Clone(r["id"]),
        ["clientId"] = Clone(r["clientId"]),
        ["statusId"] = Clone(r["statusId"]),
        ["amount"] = 0,
        ["sellerId"] = Clone(r["sellerId"]),
        ["invoiceId"] = Long(r["invoiceId"]) ?? 0,
        ["invoiceNo"] = Long(r["invoiceId"]) ?? 0,
        ["isWellalor"] = Bool(r["isWellalor"]),
        ["isDeleted"] = false,
        ["createdBy"] = Clone(r["createdBy"]),
        ["salesRepresentativeId"] = Clone(r["userId"]),
        ["createdDate"] = Clone(r["returnOrderDate"]),
        ["updatedBy"] = Clone(r["createdBy"]),
        ["updatedDate"] = Clone(r["returnOrderDate"]),
        ["productList"] = List(ReturnItems(r), i => new JsonObject
        {
            ["sellerId"] = Clone(r["sellerId"]),
            ["productName"] = Clone(store.Find("products", Long(i["productId"]) ?? 0)?["name"]),
            ["productId"] = Clone(i["productId"]),
            ["batchNo"] = Clone(i["batchId"]),
            ["quantity"] = Clone(i["quantity"]),
            ["reasonOfReturn"] = Clone(store.Find("returnReasons", Long(i["reasonId"]) ?? 0)?["name"]),
            ["reasonOfReturnId"] = Clone(i["reasonId"]),
        }),
        ["distributorId"] = Long(r["distributorId"]) ?? 0,
    };
}
