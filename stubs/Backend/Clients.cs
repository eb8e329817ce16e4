// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// Clients: the user's clients (those of the user's areas), paged and filtered; a client's orders
// by this user, active or dispatched and delivered; a client's unpaid "invoices" (invoiceNo,
// invoiceDate, deliveryDate, paymentDate, orderAmount, outstandingAmount); and the user's
// "targets", whose achieved quantities are counted from the user's stored orders.

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapClients(WebApplication app, Store store)
    {
        const int clientsPageSize = 10;

        // ClientsListModel: one page of the user's clients, narrowed by type, sub-type (ids above 0)
        // and a part of the name.
        app.MapPost("/Client/GetAllClientsByUserId", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                if (body == null) return Fail(400, "A request body is required");
                if (Long(body["userId"]) != Long(user["userId"])) return Fail(403, "Forbidden");
                long type = Long(body["clientTypeId"]) ?? 0, subType = Long(body["clientSubTypeId"]) ?? 0;
                var name = Str(body["clientName"])?.Trim() ?? "";
                var page = Math.Max(1, Long(body["pagingParameterViewModel"]?["pageNumber"]) ?? 1);
                var clients = ClientsOf(store, user)
                    .Where(c => type <= 0 || Long(c["clientTypeId"]) == type)
                    .Where(c => subType <= 0 || Long(c["clientSubTypeId"]) == subType)
                    .Where(c => (Str(c["name"]) ?? "").Contains(name, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(c => Str(c["name"]), StringComparer.OrdinalIgnoreCase)
                    .Skip((int)(page - 1) * clientsPageSize).Take(clientsPageSize).ToList();
                var data = List(clients, c => new JsonObject
                {
                    ["id"] = Clone(c["id"]),
                    ["name"] = Clone(c["name"]),
                    ["clientType"] = Clone(store.Find("clientTypes", Long(c["clientTypeId"]) ?? 0)?["name"]),
                    ["activeOrders"] = ClientOrders(Long(user["userId"]).Value, Long(c["id"]).Value, false).Count(),
                    ["isDirectClient"] = Bool(c["isDirectClient"]),
                });
                return Ok(data, clients.Count == 0 ? "No clients found" : "Success");
            });
        });

        // ClientActiveOrdersModel: statusId 10 gives the client's dispatched and delivered orders by
        // the user, any other value the active ones; with the client's HQ, divisions and outstanding.
        app.MapGet("/Client/GetOrdersByClientIdAndUserId", (HttpRequest req) => ForUser(store, req, user =>
        {
            var client = ClientsOf(store, user).FirstOrDefault(c => Long(c["id"]) == QueryLong(req, "clientId"));
            if (client == null) return Fail(404, "Client not found");
            var orders = ClientOrders(Long(user["userId"]).Value, Long(client["id"]).Value, QueryLong(req, "statusId") == Status.DispatchedAndDelivered)
                .OrderByDescending(o => Date(o["orderDate"])).ToList();
            var (hq, divisions) = (Str(store.Find("areas", Long(client["areaId"]) ?? 0)?["name"]), Names(store, "divisions", Longs(client["divisionIds"])));
            return Ok(new JsonObject
            {
                ["id"] = 1,
                ["clientOrderList"] = List(orders, o => new JsonObject
                {
                    ["id"] = Clone(o["id"]),
                    ["clientId"] = Clone(o["clientId"]),
                    ["orderNumber"] = Clone(o["orderNumber"]),
                    ["subOrderNumber"] = Clone(o["subOrderNumber"]),
                    ["orderDate"] = Day(Date(o["orderDate"])),
                    ["expectedDeliveryDate"] = Day(Date(o["expectedDeliveryDate"])),
                    ["statusName"] = OrderStatusName(Long(o["statusId"])),
                    ["sellerName"] = Clone(store.Find("sellers", Long(o["sellerId"]) ?? 0)?["name"]),
                    ["hqList"] = hq,
                    ["divisionList"] = divisions,
                    ["isDivisionOrder"] = Bool(o["isDivisionOrder"]),
                    ["createdBy"] = Clone(o["createdBy"]),
                }),
                ["totalOrderPages"] = orders.Count == 0 ? 0 : 1,
                ["hqList"] = hq,
                ["divisionList"] = divisions,
                ["currentOutStanding"] = Unpaid(Long(client["id"]).Value).Sum(i => Dec(i["outstandingAmount"]) ?? 0),
            });
        }, "UserId"));

        // ClientPendingPaymentModel: the client's invoices with an amount still outstanding.
        app.MapGet("/Client/GetPendingPaymentByClientId", (HttpRequest req) => Authed(store, req, user =>
        {
            var client = ClientsOf(store, user).FirstOrDefault(c => Long(c["id"]) == QueryLong(req, "clientId"));
            if (client == null) return Fail(404, "Client not found");
            return Ok(List(Unpaid(Long(client["id"]).Value).OrderBy(i => Date(i["invoiceDate"])), i => new JsonObject
            {
                ["invoiceNo"] = Clone(i["invoiceNo"]),
                ["invoiceDate"] = Day(Date(i["invoiceDate"])),
                ["deliveryDate"] = Day(Date(i["deliveryDate"])),
                ["paymentDate"] = Day(Date(i["paymentDate"])),
                ["orderAmount"] = Dec(i["orderAmount"]),
                ["outstandingAmount"] = Dec(i["outstandingAmount"]),
            }));
        }));

        // TargetModel: the titles of the user's targets.
        app.MapGet("/Targets/GetTargetTitleByUserId", (HttpRequest req) => ForUser(store, req, user =>
            Ok(List(store.Where("targets", "userId", Long(user["userId"]).Value), t => new JsonObject
            {
                ["text"] = Clone(t["title"]), ["value"] = Clone(t["id"]),
            }))));

        // TargetListModel: each product of one of the user's targets, with its target and the
        // quantity of the user's orders of it that were neither cancelled nor rejected.
        app.MapGet("/Targets/GetTargetsByUserId", (HttpRequest req) => ForUser(store, req, user =>
        {
            var userId = Long(user["userId"]).Value;
            var target = store.Where("targets", "userId", userId).FirstOrDefault(t => Long(t["id"]) == QueryLong(req, "targetId"));
            if (target == null) return Fail(404, "Target not found");
            var lines = store.Where("orders", "userId", userId)
                .Where(o => Long(o["statusId"]) is not (Status.Cancelled or Status.Rejected))
                .SelectMany(o => (o["items"] as JsonArray)?.OfType<JsonObject>() ?? []).ToList();
            return Ok(List((target["items"] as JsonArray)?.OfType<JsonObject>() ?? [], t => new JsonObject
            {
                ["targetProductId"] = Clone(t["targetProductId"]),
                ["targetId"] = Clone(target["id"]),
                ["product"] = Clone(store.Find("products", Long(t["productId"]) ?? 0)?["name"]),
                ["target"] = Str(t["target"]),
                ["achieved"] = lines.Where(l => Long(l["productId"]) == Long(t["productId"]))
                    .Sum(l => Dec(l["approvedQuantity"]) ?? Dec(l["quantity"]) ?? 0).ToString(CultureInfo.InvariantCulture),
            }));
        }));


        // The user's orders of a client: dispatched and delivered ones, or the active ones (neither
        // delivered, cancelled nor rejected).
        IEnumerable<JsonObject> ClientOrders(long userId, long clientId, bool delivered) =>
            store.Where("orders", "userId", userId).Where(o => Long(o["clientId"]) == clientId)
                .Where(o => delivered
                    ? Long(o["statusId"]) == Status.DispatchedAndDelivered
                    : Long(o["statusId"]) is not (Status.DispatchedAndDelivered or Status.Cancelled or Status.Rejected));

        IEnumerable<JsonObject> Unpaid(long clientId) =>
            store.Where("invoices", "clientId", clientId).Where(i => (Dec(i["outstandingAmount"]) ?? 0) > 0);

        static string OrderStatusName(long? id) => id == Status.DispatchedAndDelivered ? "Dispatched and delivered" : Status.Name(id);

    }
}
