// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// Orders: the clients and sellers a user may order for, seller and depot stock (the stored batches),
// adding an order with its lines, the user's orders by status (with the filter's client name and
// dates) and an order's lines. An order is stored as { id, userId, clientId, sellerId, orderNumber,
// subOrderNumber, orderDate, expectedDeliveryDate, statusId, isDivisionOrder, createdBy, items:
// [{ productId, quantity, approvedQuantity, depotId, divisionId }] }.

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    /// <summary>Orders listed on one page when the request names no page size.</summary>
    const int OrderPageSize = 10;

    static void MapOrders(WebApplication app, Store store)
    {
        app.MapGet("/Client/GetClientByUserId", (HttpRequest req) => ForUser(store, req, user => Ok(List(ClientsOf(store, user), ClientView))));

        app.MapGet("/Client/GetSellerList", (HttpRequest req) => ForUser(store, req, user => Ok(List(SellersOf(store, user), SellerView))));

        // The seller's stock of a product: its stored batches.
        app.MapGet("/Stock/GetSellerProductStock", (HttpRequest req) => Authed(store, req, user =>
        {
            if (QueryLong(req, "sellerId") is not long sellerId || QueryLong(req, "productId") is not long productId)
                return Fail(400, "sellerId and productId are required");
            if (store.Find("sellers", sellerId) == null) return Fail(404, "Seller not found");
            return Ok(JsonValue.Create(store.All("batches")
                .Where(b => Long(b["sellerId"]) == sellerId && Long(b["productId"]) == productId)
                .Sum(b => Dec(b["quantity"]) ?? 0)));
        }));

        // The depot's own stock of a product: its stored batches that no seller holds.
        app.MapGet("/Stock/GetDepoStock", (HttpRequest req) => Authed(store, req, user =>
        {
            if (QueryLong(req, "depotId") is not long depotId || QueryLong(req, "productId") is not long productId)
                return Fail(400, "depotId and productId are required");
            if (store.Find("depots", depotId) == null) return Fail(404, "Depot not found");
            return Ok(JsonValue.Create(store.All("batches")
                .Where(b => Long(b["depotId"]) == depotId && Long(b["sellerId"]) == null && Long(b["productId"]) == productId)
                .Sum(b => Dec(b["quantity"]) ?? 0)));
        }));

        app.MapPost("/Order/AddNewOrder", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user => AddOrders(store, user, body));
        });

        app.MapPost("/Order/GetOrderListByUserIdAndStatusId", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                if (body == null) return Fail(400, "A request body is required");
                if (Long(body["userId"]) != Long(user["userId"])) return Fail(403, "Forbidden");
                return Ok(OrderList(store, user, body));
            });
        });

        app.MapGet("/Order/GetOrderDetailsByOrderId", (HttpRequest req) => Authed(store, req, user =>
        {
            if (QueryLong(req, "orderId") is not long orderId || !bool.TryParse(req.Query["IsDivisionOrder"], out var isDivision))
                return Fail(400, "orderId and IsDivisionOrder are required");
            var order = store.All("orders").FirstOrDefault(o => Long(o["id"]) == orderId && Bool(o["isDivisionOrder"]) == isDivision);
            if (order == null || Long(order["userId"]) != Long(user["userId"])) return Fail(404, "Order not found");
            var sellerName = Str(store.Find("sellers", Long(order["sellerId"]) ?? 0)?["name"]);
            return Ok(List((order["items"] as JsonArray)?.OfType<JsonObject>() ?? [], i =>
            {
                var name = Str(store.Find("products", Long(i["productId"]) ?? 0)?["name"]);
                return new JsonObject
                {
                    ["productId"] = Clone(i["productId"]),
                    ["item"] = name,
                    ["productName"] = name,
                    ["sellerName"] = sellerName,
                    ["quantity"] = Clone(i["quantity"]),
                    ["approvedQuantity"] = Clone(i["approvedQuantity"]),
                };
            }));
        }));
    }

    static string OrderStatusName(long? statusId) =>
        statusId == Status.DispatchedAndDelivered ? "Dispatched and delivered" : Status.Name(statusId);

    /// <summary>
    /// AddOrderViewModel { orderList: [NewOrderRequestModel] }: every order is checked first (the
    /// user's own, one of the user's clients, a known seller, at least one line, each line a known
    /// product with a quantity above zero), then all are stored as pending.
    /// </summary>
    static IResult AddOrders(Store store, JsonObject user, JsonObject body)
    {
        var userId = Long(user["userId"]).Value;
        var orders = (body?["orderList"] as JsonArray)?.OfType<JsonObject>().ToList();
        if (orders == null || orders.Count == 0) return Fail(400, "No order to add");
        var clients = ClientsOf(store, user).Select(c => Long(c["id"]) ?? 0).ToHashSet();
        foreach (var o in orders)
        {
            if (Long(o["userId"]) != userId) return Fail(403, "Forbidden");
            if (!clients.Contains(Long(o["clientId"]) ?? 0)) return Fail(400, "Select client");
            if (store.Find("sellers", Long(o["sellerId"]) ?? 0) == null) return Fail(400, "Select seller");
            var lines = (o["details"] as JsonArray)?.OfType<JsonObject>().ToList();
            if (lines == null || lines.Count == 0) return Fail(400, "Minimum one item need to be added");
            if (lines.Any(l => store.Find("products", Long(l["productId"]) ?? 0) == null)) return Fail(400, "Unknown product");
            if (lines.Any(l => (Dec(l["quantity"]) ?? 0) <= 0)) return Fail(400, "Quantity cannot be zero");
        }

        var added = new JsonArray();
        foreach (var o in orders)
        {
            var id = store.NextId("orders");
            var number = $"ORD-{DateTime.Now.Year}-{id:D4}";
            var order = store.Add("orders", new JsonObject
            {
                ["id"] = id,
                ["userId"] = userId,
                ["clientId"] = Long(o["clientId"]),
                ["sellerId"] = Long(o["sellerId"]),
                ["orderNumber"] = number,
                ["subOrderNumber"] = number + "-1",
                ["orderDate"] = (Date(o["orderDate"]) ?? DateTime.Now).ToString("s", CultureInfo.InvariantCulture),
                ["expectedDeliveryDate"] = Date(o["deliveryDate"])?.ToString("s", CultureInfo.InvariantCulture),
                ["statusId"] = Status.Pending,
                ["isDivisionOrder"] = Bool(o["isWellalor"]),
                ["createdBy"] = Str(user["fullName"]),
                ["items"] = List(((JsonArray)o["details"]).OfType<JsonObject>(), l => new JsonObject
                {
                    ["productId"] = Long(l["productId"]),
                    ["quantity"] = Dec(l["quantity"]),
                    ["approvedQuantity"] = null,
                    ["depotId"] = Long(l["depotId"]),
                    ["divisionId"] = Long(l["divisionId"]),
                }),
            });
            added.Add(new JsonObject
            {
                ["orderId"] = id,
                ["clientId"] = Clone(order["clientId"]),
                ["clientName"] = Clone(store.Find("clients", Long(order["clientId"]) ?? 0)?["name"]),
                ["sellerId"] = Clone(order["sellerId"]),
                ["sellerName"] = Clone(store.Find("sellers", Long(order["sellerId"]) ?? 0)?["name"]),
                ["statusId"] = Status.Pending,
                ["statusName"] = OrderStatusName(Status.Pending),
                ["createdBy"] = Clone(order["createdBy"]),
                ["createdDate"] = Now(),
            });
        }
        return Ok(added, "Order added successfully");
    }

    /// <summary>
    /// OrderModel rows of the user's orders, newest first: statusId 0 lists every status, 2 the
    /// pending ones (pending and pending for approval), any other that status; clientName (part of
    /// the client's name), orderDt and expectedDt (the day) narrow it; one page of it.
    /// </summary>
    static JsonArray OrderList(Store store, JsonObject user, JsonObject body)
    {
        var statusId = Long(body["statusId"]) ?? 0;
        var clientName = Str(body["clientName"]);
        DateTime? orderDay = Date(body["orderDt"])?.Date, expectedDay = Date(body["expectedDt"])?.Date;
        var pageSize = Long(body["pageSize"]) is long size && size > 0 ? (int)size : OrderPageSize;
        var page = (int)Math.Max(1, Long(body["pagingParameterViewModel"]?["pageNumber"]) ?? Long(body["pageNumber"]) ?? 1);

        bool StatusMatches(long? s) => statusId == 0 || s == statusId
            || (statusId == Status.Pending && s == Status.PendingForApproval);
        string ClientName(JsonObject o) => Str(store.Find("clients", Long(o["clientId"]) ?? 0)?["name"]);

        var orders = store.Where("orders", "userId", Long(user["userId"]).Value)
            .Where(o => StatusMatches(Long(o["statusId"])))
            .Where(o => string.IsNullOrEmpty(clientName) || (ClientName(o) ?? "").Contains(clientName.Trim(), StringComparison.OrdinalIgnoreCase))
            .Where(o => orderDay == null || Date(o["orderDate"])?.Date == orderDay)
            .Where(o => expectedDay == null || Date(o["expectedDeliveryDate"])?.Date == expectedDay)
            .OrderByDescending(o => Date(o["orderDate"])).ThenByDescending(o => Long(o["id"]))
            .Skip((page - 1) * pageSize).Take(pageSize);

        return List(orders, o => new JsonObject
        {
            ["subOrderId"] = Str(o["id"]),
            ["clientName"] = ClientName(o),
            ["orderDate"] = Day(Date(o["orderDate"])),
            ["expectedDeliveryDate"] = Day(Date(o["expectedDeliveryDate"])),
            ["sellerName"] = Clone(store.Find("sellers", Long(o["sellerId"]) ?? 0)?["name"]),
            ["orderNumber"] = Clone(o["orderNumber"]),
            ["subOrderNumber"] = Clone(o["subOrderNumber"]),
            ["isDivisionOrder"] = Bool(o["isDivisionOrder"]),
            ["createdBy"] = Clone(o["createdBy"]),
            ["statusName"] = OrderStatusName(Long(o["statusId"])),
            ["statusId"] = Long(o["statusId"]),
            ["productOrders"] = null,
        });
    }
}
