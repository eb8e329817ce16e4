// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
//
// Stock: a direct client's own stock ("clientStocks": clientId, productId, batchNo, expiryDate,
// quantity) and a depot's stock (the "batches" that name a depotId), each by batch and expiry.

using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapStock(WebApplication app, Store store)
    {
        // The user's direct clients (ClientListModel), the ones that keep stock of their own.
        app.MapGet("/Client/GetDirectClientByUserId", (HttpRequest req) => ForUser(store, req, user =>
            Ok(List(ClientsOf(store, user).Where(c => Bool(c["isDirectClient"])), ClientView))));

        // The products a client holds stock of ({ value, text }).
        app.MapGet("/Product/GetProductListByClientId", (HttpRequest req) => Authed(store, req, user =>
        {
            var client = OwnClient(user, req.Query["clientId"]);
            if (client == null) return Fail(404, "Client not found");
            var held = store.Where("clientStocks", "clientId", Long(client["id"]).Value).Select(s => Long(s["productId"])).ToHashSet();
            return Ok(List(store.All("products").Where(p => held.Contains(Long(p["id"]))), DropDown));
        }));

        // A client's stock of one product, one row per batch (StockModel).
        app.MapGet("/Product/GetClientProductStockByProductIdAndClientId", (HttpRequest req) => Authed(store, req, user =>
        {
            var client = OwnClient(user, req.Query["clientId"]);
            if (client == null) return Fail(404, "Client not found");
            var productId = Long(JsonValue.Create((string)req.Query["productId"]));
            return Ok(List(store.Where("clientStocks", "clientId", Long(client["id"]).Value)
                .Where(s => Long(s["productId"]) == productId).OrderBy(s => Date(s["expiryDate"])), StockRow));
        }));

        // The depots of the user's areas and divisions ({ value, text }).
        app.MapGet("/Stock/GetDepoListByUserId", (HttpRequest req) => ForUser(store, req, user =>
            Ok(List(OwnDepots(user), d => new JsonObject { ["value"] = Clone(d["id"]), ["text"] = Clone(d["name"]) }))));

        // The products a depot holds stock of ({ value, text }).
        app.MapGet("/Product/GetProductListByDepoId", (HttpRequest req) => Authed(store, req, user =>
        {
            var depot = OwnDepot(user, req.Query["depoId"]);
            if (depot == null) return Fail(404, "Depot not found");
            var held = store.Where("batches", "depotId", Long(depot["id"]).Value).Select(b => Long(b["productId"])).ToHashSet();
            return Ok(List(store.All("products").Where(p => held.Contains(Long(p["id"]))), DropDown));
        }));

        // A depot's stock of one product, one row per batch (StockModel).
        app.MapGet("/Product/GetDepoProductStockByProductIdAndDepoId", (HttpRequest req) => Authed(store, req, user =>
        {
            var depot = OwnDepot(user, req.Query["depoId"]);
            if (depot == null) return Fail(404, "Depot not found");
            var productId = Long(JsonValue.Create((string)req.Query["productId"]));
            return Ok(List(store.Where("batches", "depotId", Long(depot["id"]).Value)
                .Where(b => Long(b["productId"]) == productId).OrderBy(b => Date(b["expiryDate"])), StockRow));
        }));

        // A direct client of the user's, by the id in the query; null when it is none.
        JsonObject OwnClient(JsonObject user, string id) =>
            ClientsOf(store, user).FirstOrDefault(c => Bool(c["isDirectClient"]) && Long(c["id"]) == Long(JsonValue.Create(id)));

        IEnumerable<JsonObject> OwnDepots(JsonObject user)
        {
            var (areas, divisions) = (Areas(user), Divisions(user));
            var ids = store.All("areaDepots").Where(ad => areas.Contains(Long(ad["areaId"]) ?? 0) && divisions.Contains(Long(ad["divisionId"]) ?? 0))
                .Select(ad => Long(ad["depotId"])).ToHashSet();
            return store.All("depots").Where(d => ids.Contains(Long(d["id"])));
        }

        JsonObject OwnDepot(JsonObject user, string id) => OwnDepots(user).FirstOrDefault(d => Long(d["id"]) == Long(JsonValue.Create(id)));

        // StockModel: name is the batch number.
        static JsonNode StockRow(JsonObject s) => new JsonObject
        {
            ["name"] = Clone(s["batchNo"]),
            ["stock"] = Long(s["quantity"]) ?? 0,
            ["expiryDate"] = Day(Date(s["expiryDate"])),
        };
    }
}
