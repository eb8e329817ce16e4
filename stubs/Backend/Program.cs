// Stands in for the app's backend, which can't be had here: a small ASP.NET Core minimal API on
// 127.0.0.1 that answers the app's Refit calls from an in-memory store seeded from data.json.
//
// Every answer is HTTP 200 with the envelope { statusCode, message, data, warningMessage } that the
// app's ApiResponseModel<T> reads; failures are told by statusCode in the body (a non-success HTTP
// status would make Refit throw and the app's APIManager return null). Login issues a random token;
// every other call must send exactly that token, raw, as the Authorization header, which is how the
// app's APIManager passes it. Routes are matched case-insensitively, as the app's routes mix cases.
//
// To add an endpoint: map it in Map() below, wrap it in ForUser/Authed, and read or write records
// through Store (store.All/Where/Find/Add on a named section; a new section starts empty).

using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using static Backend.Store;

namespace Backend;

public static class Program
{
    /// <summary>dotnet run --project stubs/Backend -- [--urls http://127.0.0.1:5080] [--data path/to/data.json]</summary>
    public static void Main(string[] args)
    {
        string url = "http://127.0.0.1:5080", data = null;
        for (var i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
            if (args[i] == "--urls") url = Next();
            else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
            else if (args[i] == "--data") data = Next();
            else if (args[i].StartsWith("--data=")) data = args[i]["--data=".Length..];
        }
        var app = BackendServer.Start(url.Split(';')[0], data);
        Console.WriteLine($"Backend listening on {app.Address()}");
        app.WaitForShutdown();
    }
}

/// <summary>The body of every answer, as the app's ApiResponseModel reads it (camelCase on the wire).</summary>
public sealed record Reply(int StatusCode, string Message, object Data, string WarningMessage);

public static partial class BackendServer
{
    static readonly ConditionalWeakTable<WebApplication, Store> stores = new();

    /// <summary>The store of the server started last (tests that start one server use this).</summary>
    public static Store Store { get; private set; }

    public static string DefaultDataFile =>
        Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location) ?? AppContext.BaseDirectory, "data.json");

    /// <summary>Starts a server on the given URL (port 0 picks a free port) and returns it running.</summary>
    public static WebApplication Start(string url = "http://127.0.0.1:0", string dataFile = null)
    {
        var store = Store.Load(dataFile ?? DefaultDataFile);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(BackendServer).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        builder.Logging.AddConsole();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        Map(app, store);
        app.StartAsync().GetAwaiter().GetResult();
        stores.AddOrUpdate(app, store);
        Store = store;
        return app;
    }

    /// <summary>The base address the server really listens on, e.g. http://127.0.0.1:41234 (no trailing slash).</summary>
    public static string Address(this WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault()?.TrimEnd('/');

    /// <summary>The store of this very server.</summary>
    public static Store GetStore(this WebApplication app) => stores.TryGetValue(app, out var s) ? s : null;

    // ---------------------------------------------------------------- envelope and guards

    public static IResult Ok(JsonNode data, string message = "Success") => Results.Json(new Reply(200, message, data, null));

    /// <summary>A refusal leaves data out, so the app reads its default (a null data can't be read as a long).</summary>
    public static IResult Fail(int statusCode, string message) => Results.Json(new Reply(statusCode, message, null, null),
        new JsonSerializerOptions(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull });

    /// <summary>The request's JSON body, its names matched case-insensitively; null when it is not a JSON object.</summary>
    static async Task<JsonObject> ReadBody(HttpRequest req)
    {
        try
        {
            return JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>A whole number from the query string, or null when it is missing or not a number.</summary>
    static long? QueryLong(HttpRequest req, string key) =>
        long.TryParse(req.Query[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>Runs the handler for the token's user; refuses a missing or unknown token.</summary>
    static IResult Authed(Store store, HttpRequest req, Func<JsonObject, IResult> handler)
    {
        lock (store.Sync)
        {
            var userId = store.UserOfToken(req.Headers.Authorization.ToString());
            if (userId == null) return Fail(401, "Unauthorized");
            var user = store.User(userId.Value);
            return user == null ? Fail(401, "Unauthorized") : handler(user);
        }
    }

    /// <summary>
    /// As Authed, for calls that name a user in the query (userIdKey, matched case-insensitively):
    /// the token must be that user's own.
    /// </summary>
    static IResult ForUser(Store store, HttpRequest req, Func<JsonObject, IResult> handler, string userIdKey = "userId") =>
        Authed(store, req, user =>
        {
            if (!long.TryParse(req.Query[userIdKey], NumberStyles.Integer, CultureInfo.InvariantCulture, out var asked))
                return Fail(400, $"{userIdKey} is required");
            return asked != Long(user["userId"]) ? Fail(403, "Forbidden") : handler(user);
        });

    // ---------------------------------------------------------------- endpoints

    static void Map(WebApplication app, Store store)
    {
        app.MapPost("/Userapi/login", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);

            lock (store.Sync)
            {
                string name = Str(body?["userName"]), password = Str(body?["password"]);
                var user = name == null ? null : store.All("users")
                    .FirstOrDefault(u => string.Equals(Str(u["userName"]), name.Trim(), StringComparison.OrdinalIgnoreCase));
                if (user == null || password == null || Str(user["password"]) != password)
                    return Fail(401, "Invalid Username/Password");

                var deviceId = Str(body["notificationDeviceId"]);
                if (!string.IsNullOrEmpty(deviceId)) user["notificationDeviceId"] = deviceId;
                var userId = Long(user["userId"]).Value;
                return Ok(new JsonObject
                {
                    ["userId"] = userId,
                    ["userName"] = Str(user["userName"]),
                    ["password"] = null,
                    ["termSelect"] = Bool(user["termSelect"]),
                    ["token"] = store.IssueToken(userId),
                    ["menuList"] = MenuList(store, user),
                    ["isMobileAccess"] = Bool(user["isMobileAccess"]),
                    ["notificationDeviceId"] = Str(user["notificationDeviceId"]),
                }, "Login successful");
            }
        });

        app.MapGet("/UserApi/GetUserProfile", (HttpRequest req) => ForUser(store, req, user => Ok(Profile(store, user)), "userid"));

        app.MapGet("/OfflineData/GetMyVisitOffLineData", (HttpRequest req) => ForUser(store, req, user => Ok(MyVisitOfflineData(store, user))));

        app.MapGet("/OfflineData/GetVisitCommonOffLineDataByUserId", (HttpRequest req) => ForUser(store, req, user => Ok(VisitCommonData(store, user))));

        app.MapGet("/OfflineData/GetCommonListOffLineDataByUserId", (HttpRequest req) => ForUser(store, req, user => Ok(new JsonObject
        {
            ["specializationList"] = List(store.All("specializations"), DropDown),
            ["clientTypeList"] = List(store.All("clientTypes"), DropDown),
            ["clientSubTypeList"] = List(store.All("clientSubTypes"), DropDown),
            ["modeOfTransportList"] = List(store.All("transportModes"), DropDown),
        })));

        app.MapGet("/DashBoard/GetDashBoardDetailsByUserId", (HttpRequest req) => ForUser(store, req, user => Ok(Dashboard(store, user))));
        // The calls of each part of the app, one file each beside this one.
        MapMenu(app, store);
        MapVisits(app, store);
        MapCheckIn(app, store);
        MapOrders(app, store);
        MapReturns(app, store);
        MapStock(app, store);
        MapExpenses(app, store);
        MapLeads(app, store);
        MapCollections(app, store);
        MapClients(app, store);
        MapAccount(app, store);
        MapSync(app, store);
        MapMaps(app, store);
    }

    // ---------------------------------------------------------------- shapes of data (the app's models, camelCase)

    /// <summary>Status ids as the app's MyVisitStatus class numbers them.</summary>
    public static class Status
    {
        public const long Approved = 1, Pending = 2, Cancelled = 3, Assigned = 4, Rejected = 5, Completed = 6,
            PendingForCheckOut = 7, ShortClose = 9, DispatchedAndDelivered = 10, PendingForApproval = 13;

        public static string Name(long? id) => id switch
        {
            Approved => "Approved", Pending => "Pending", Cancelled => "Cancelled", Rejected => "Rejected",
            Completed => "Completed", PendingForCheckOut => "Pending for checkout", PendingForApproval => "Pending for approval",
            _ => null,
        };
    }

    /// <summary>Visit type ids as the app's VisitTypeStatus class numbers them.</summary>
    public static class VisitType
    {
        public const long Assigned = 1, UnAssigned = 2, FollowUp = 4, Cancelled = 6;
    }

    static JsonArray List(IEnumerable<JsonObject> records, Func<JsonObject, JsonNode> shape) =>
        new(records.Select(shape).ToArray());

    /// <summary>{ value, text } from a lookup record { id, name }.</summary>
    static JsonNode DropDown(JsonObject r) => new JsonObject { ["value"] = Clone(r["id"]), ["text"] = Clone(r["name"]) };

    static string Day(DateTime? d) => d?.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);

    static string Now() => DateTime.Now.ToString("s", CultureInfo.InvariantCulture);

    static JsonArray MenuList(Store store, JsonObject user)
    {
        var ids = Longs(user["menuIds"]).ToHashSet();
        return List(store.All("menus").Where(m => ids.Contains(Long(m["id"]) ?? 0)).OrderBy(m => Long(m["sequenceNo"]) ?? long.MaxValue),
            m => new JsonObject
            {
                ["id"] = Clone(m["id"]),
                ["name"] = Clone(m["name"]),
                ["lstSubMenues"] = List((m["subMenus"] as JsonArray)?.OfType<JsonObject>() ?? [],
                    s => new JsonObject { ["id"] = Clone(s["id"]), ["subMenuName"] = Clone(s["name"]) }),
                ["sequenceNo"] = Clone(m["sequenceNo"]),
            });
    }

    static string Names(Store store, string section, IEnumerable<long> ids) =>
        string.Join(", ", ids.Select(id => Str(store.Find(section, id)?["name"])).Where(n => n != null));

    /// <summary>MyProfileModel.</summary>
    static JsonObject Profile(Store store, JsonObject user) => new()
    {
        ["id"] = Clone(user["userId"]),
        ["name"] = Clone(user["fullName"]),
        ["email"] = Clone(user["email"]),
        ["mobile"] = Clone(user["mobile"]),
        ["companyNames"] = Str(user["companyNames"]) ?? "",
        ["divisions"] = Names(store, "divisions", Longs(user["divisionIds"])),
        ["reportingTo"] = Str(store.User(Long(user["reportingToUserId"]) ?? 0)?["fullName"]) ?? "",
        ["hq"] = Names(store, "areas", Longs(user["areaIds"])),
    };

    // ---- visits: routes (a user's fixed routes), routePlans (a route planned over a date range) and visits

    /// <summary>MyVisitOfflineDataModel: the user's planned routes with their visits, and the user's routes.</summary>
    static JsonObject MyVisitOfflineData(Store store, JsonObject user)
    {
        var userId = Long(user["userId"]).Value;
        return new JsonObject
        {
            ["id"] = 1,
            ["date"] = Now(),
            ["myVisitsList"] = List(store.Where("routePlans", "userId", userId).OrderBy(p => Date(p["fromDate"])), p => PlanView(store, p)),
            ["routeList"] = List(store.Where("routes", "userId", userId), r => new JsonObject
            {
                ["id"] = Clone(r["id"]),
                ["routeName"] = Clone(r["name"]),
                ["visitsCount"] = Longs(r["clientIds"]).Count(),
                ["userId"] = Clone(r["userId"]),
                ["routeId"] = Clone(r["id"]),
                ["text"] = Clone(r["name"]),
                ["value"] = Clone(r["id"]),
            }),
        };
    }

    /// <summary>What the app needs to know of one planned route, its own and its visits' views alike.</summary>
    sealed record Plan(JsonObject Record, string RouteName, DateTime? From, DateTime? To, long? StatusId, long? CancelledStatus,
        bool Started, bool Completed, List<JsonObject> Visits)
    {
        public bool Locked => CancelledStatus != null;
        public bool Editable => !Locked && !Started && !Completed;
        public bool AllowedToStart => StatusId == Status.Approved && !Locked && !Completed;
        public string RouteDate => From == To ? Day(From) : $"{Day(From)} - {Day(To)}";
    }

    static Plan ReadPlan(Store store, JsonObject p)
    {
        var visits = store.Where("visits", "routePlanId", Long(p["id"]) ?? 0).ToList();
        var live = visits.Where(v => Long(v["visitTypeId"]) != VisitType.Cancelled).ToList();
        return new Plan(p, Str(store.Find("routes", Long(p["routeId"]) ?? 0)?["name"]), Date(p["fromDate"]), Date(p["toDate"]),
            Long(p["statusId"]), Long(p["cancelledStatus"]), Bool(p["isRouteStarted"]),
            live.Count > 0 && live.All(v => Long(v["statusId"]) == Status.Completed), visits);
    }

    /// <summary>MyVisitsListModel for one planned route. cancelledStatus comes after the flags, as the app's setter overrides them.</summary>
    static JsonNode PlanView(Store store, JsonObject p)
    {
        var plan = ReadPlan(store, p);
        var today = DateTime.Today;
        return new JsonObject
        {
            ["id"] = Clone(p["id"]),
            ["fromDate"] = Clone(p["fromDate"]),
            ["toDate"] = Clone(p["toDate"]),
            ["routeName"] = plan.RouteName,
            ["visitsCount"] = plan.Visits.Count(v => Long(v["visitTypeId"]) != VisitType.Cancelled),
            ["statusId"] = plan.StatusId,
            ["userId"] = Clone(p["userId"]),
            ["routeId"] = Clone(p["routeId"]),
            ["cancelReasonId"] = Clone(p["cancelReasonId"]),
            ["isApproved"] = plan.StatusId == Status.Approved ? true : plan.StatusId == Status.Rejected ? false : null,
            ["approvalPendingFor"] = Clone(p["approvalPendingFor"]),
            ["rejectedFor"] = Clone(p["rejectedFor"]),
            ["isRouteStarted"] = plan.Started,
            ["isAllowedToChangeRoute"] = plan.Editable,
            ["isInSlot"] = plan.From?.Date <= today && today <= plan.To?.Date,
            ["visitsList"] = ScheduleView(store, plan),
            ["statusName"] = Status.Name(plan.StatusId),
            ["isEditable"] = plan.Editable,
            ["isCancelable"] = plan.Editable,
            ["isCancelled"] = plan.CancelledStatus == Status.Cancelled,
            ["isCompleted"] = plan.Completed,
            ["isRouteInProgress"] = plan.Started && !plan.Completed,
            ["cancelledStatus"] = plan.CancelledStatus,
            ["text"] = plan.RouteName,
            ["value"] = Clone(p["id"]),
            // the same row as the app's second part of MyVisitsListModel (MyVisitModel.cs) names it
            ["routeDate"] = Clone(p["fromDate"]),
            ["status"] = Status.Name(plan.StatusId),
            ["approvedBy"] = plan.StatusId == Status.Approved ? Str(store.User(Long(store.User(Long(p["userId"]) ?? 0)?["reportingToUserId"]) ?? 0)?["fullName"]) : null,
            ["routeVisitsCount"] = plan.Visits.Count(v => Long(v["visitTypeId"]) != VisitType.Cancelled),
            ["cancellationReasonId"] = Long(p["cancelReasonId"]) ?? 0,
            ["cancellationReasonName"] = Str(store.Find("cancellationReasons", Long(p["cancelReasonId"]) ?? 0)?["name"]),
        };
    }

    /// <summary>VisitScheduleListModel as the container of a planned route's visits, split by visit type.</summary>
    static JsonObject ScheduleView(Store store, Plan plan)
    {
        JsonArray OfType(long type) => List(plan.Visits.Where(v => Long(v["visitTypeId"]) == type), v => VisitView(store, plan, v));
        return new JsonObject
        {
            ["id"] = Clone(plan.Record["id"]),
            ["mtpDetailsId"] = Clone(plan.Record["id"]),
            ["text"] = plan.RouteName,
            ["routeName"] = plan.RouteName,
            ["visitCount"] = plan.Visits.Count(v => Long(v["visitTypeId"]) != VisitType.Cancelled),
            ["routeFromDate"] = Clone(plan.Record["fromDate"]),
            ["routeToDate"] = Clone(plan.Record["toDate"]),
            ["routeDate"] = plan.RouteDate,
            ["isRouteCompleted"] = plan.Completed,
            ["isAllowedToStartRoute"] = plan.AllowedToStart,
            ["routeCheckInDateTime"] = Clone(plan.Record["routeCheckInDateTime"]),
            ["assignedVisits"] = OfType(VisitType.Assigned),
            ["unAssignedVisits"] = OfType(VisitType.UnAssigned),
            ["followUpVisits"] = OfType(VisitType.FollowUp),
            ["cancelVisits"] = OfType(VisitType.Cancelled),
        };
    }

    /// <summary>
    /// VisitScheduleListModel for one visit. Its id is the planned route's id (the app looks the
    /// route up by it); statusId comes before visiteTypeId, as the app's setter for the latter reads the former.
    /// </summary>
    static JsonNode VisitView(Store store, Plan plan, JsonObject v)
    {
        var client = store.Find("clients", Long(v["clientId"]) ?? 0);
        return new JsonObject
        {
            ["id"] = Clone(plan.Record["id"]),
            ["visitId"] = Clone(v["id"]),
            ["mtpDetailsId"] = Clone(plan.Record["id"]),
            ["clientId"] = Clone(v["clientId"]),
            ["clientName"] = Clone(client?["name"] ?? v["clientName"]),
            ["clientAddress"] = Clone(client?["address"]),
            ["isTechnicalVisit"] = Bool(v["isTechnicalVisit"]),
            ["isDirectClient"] = client == null ? null : Bool(client["isDirectClient"]),
            ["serverDateTime"] = Now(),
            ["visitDetails"] = null,
            ["value"] = Clone(v["id"]),
            ["text"] = Clone(client?["name"] ?? v["clientName"]),
            ["statusId"] = Clone(v["statusId"]),
            ["visiteTypeId"] = Clone(v["visitTypeId"]),
            ["cancelreasonid"] = Long(v["cancelReasonId"]) ?? -1,
            ["isAddedVisit"] = Bool(v["isAddedVisit"]),
            ["routeFromDate"] = Clone(plan.Record["fromDate"]),
            ["routeToDate"] = Clone(plan.Record["toDate"]),
            ["routeDate"] = plan.RouteDate,
            ["isRouteCompleted"] = plan.Completed,
            ["isAllowedToStartRoute"] = plan.AllowedToStart,
            ["routeCheckInDateTime"] = Clone(plan.Record["routeCheckInDateTime"]),
            ["checkInData"] = null,
        };
    }

    // ---- common data for visits: lookups, the user's clients, products, sellers and depots

    static HashSet<long> Areas(JsonObject user) => Longs(user["areaIds"]).ToHashSet();

    static HashSet<long> Divisions(JsonObject user) => Longs(user["divisionIds"]).ToHashSet();

    /// <summary>[{ areaId, divisionId }] for every pair of the record's areaIds (or areaId) and divisionIds.</summary>
    static JsonArray AreaDivisions(JsonObject r) =>
        new((r["areaIds"] != null ? Longs(r["areaIds"]) : Longs(new JsonArray(Clone(r["areaId"]))))
            .SelectMany(a => Longs(r["divisionIds"]).Select(d => (JsonNode)new JsonObject { ["areaId"] = a, ["divisionId"] = d }))
            .ToArray());

    /// <summary>ClientListModel.</summary>
    static JsonNode ClientView(JsonObject c) => new JsonObject
    {
        ["value"] = Clone(c["id"]),
        ["text"] = Clone(c["name"]),
        ["placeId"] = Clone(c["placeId"]),
        ["isWellalor"] = Bool(c["isWellalor"]),
        ["isDirectClient"] = Bool(c["isDirectClient"]),
        ["address"] = Clone(c["address"]),
        ["divisionId"] = Longs(c["divisionIds"]).Cast<long?>().FirstOrDefault(),
        ["areaDivisionList"] = AreaDivisions(c),
    };

    /// <summary>SellerListModel.</summary>
    static JsonNode SellerView(JsonObject s) => new JsonObject
    {
        ["value"] = Clone(s["id"]),
        ["text"] = Clone(s["name"]),
        ["isWellalor"] = Bool(s["isWellalor"]),
        ["areaDivisionList"] = AreaDivisions(s),
        ["divisionId"] = Longs(s["divisionIds"]).Cast<long?>().FirstOrDefault(),
    };

    public static IEnumerable<JsonObject> ClientsOf(Store store, JsonObject user)
    {
        var areas = Areas(user);
        return store.All("clients").Where(c => areas.Contains(Long(c["areaId"]) ?? 0));
    }

    public static IEnumerable<JsonObject> SellersOf(Store store, JsonObject user)
    {
        var areas = Areas(user);
        return store.All("sellers").Where(s => Bool(s["isWellalor"]) || Longs(s["areaIds"]).Any(areas.Contains));
    }

    /// <summary>ProductsModel: the user's divisions' products, samples and gifts, the lookups and the user's sellers.</summary>
    static JsonObject ProductsData(Store store, JsonObject user)
    {
        var divisions = Divisions(user);
        var mine = store.All("products").Where(p => divisions.Contains(Long(p["divisionId"]) ?? 0)).ToList();
        IEnumerable<JsonObject> Kind(string kind) => mine.Where(p => (Str(p["kind"]) ?? "product") == kind);
        return new JsonObject
        {
            ["visitId"] = 0,
            ["productList"] = List(Kind("product"), p => new JsonObject
            {
                ["value"] = Clone(p["id"]), ["text"] = Clone(p["name"]), ["divisionId"] = Clone(p["divisionId"]),
            }),
            ["sampleProductList"] = List(Kind("sample"), DropDown),
            ["discussedItemList"] = List(Kind("product"), DropDown),
            ["giftList"] = List(Kind("gift"), DropDown),
            ["productTypeList"] = List(store.All("productTypes"), DropDown),
            ["sellerList"] = List(SellersOf(store, user), SellerView),
            ["discussedItemTypeList"] = List(store.All("discussedItemTypes"), DropDown),
        };
    }

    /// <summary>MyVisitOfflineCommonDataModel.</summary>
    static JsonObject VisitCommonData(Store store, JsonObject user)
    {
        var userId = Long(user["userId"]).Value;
        var (areas, divisions) = (Areas(user), Divisions(user));
        var warnings = store.All("warningMessages").FirstOrDefault();
        return new JsonObject
        {
            ["warningMessages"] = warnings == null ? null : new JsonObject
            {
                ["id"] = 1,
                ["cancellationReasonWarningMessage"] = Clone(warnings["cancellationReasonWarningMessage"]),
                ["routeListWarningMessage"] = Clone(warnings["routeListWarningMessage"]),
            },
            ["cancellationReasonList"] = List(store.All("cancellationReasons"), DropDown),
            ["alongWithUserList"] = List(store.Where("alongWithUsers", "userId", userId), a => new JsonObject
            {
                ["value"] = Clone(a["alongWithUserId"]), ["text"] = Clone(a["name"]),
            }),
            ["productsData"] = ProductsData(store, user),
            ["clientList"] = List(ClientsOf(store, user), ClientView),
            ["areaDepoList"] = List(store.All("areaDepots").Where(ad => areas.Contains(Long(ad["areaId"]) ?? 0) && divisions.Contains(Long(ad["divisionId"]) ?? 0)),
                ad => new JsonObject
                {
                    ["divisionId"] = Clone(ad["divisionId"]),
                    ["areaId"] = Clone(ad["areaId"]),
                    ["depotId"] = Clone(ad["depotId"]),
                    ["depoCode"] = Clone(store.Find("depots", Long(ad["depotId"]) ?? 0)?["code"]),
                }),
        };
    }

    // ---- dashboard

    /// <summary>DashboardDetailsModel, every count taken from the stored records of the user.</summary>
    static JsonObject Dashboard(Store store, JsonObject user)
    {
        var userId = Long(user["userId"]).Value;
        var plans = store.Where("routePlans", "userId", userId).ToList();
        var planIds = plans.Select(p => Long(p["id"]) ?? 0).ToHashSet();
        var visits = store.All("visits").Where(v => planIds.Contains(Long(v["routePlanId"]) ?? 0)).ToList();
        bool IsCancelled(JsonObject v) => Long(v["visitTypeId"]) == VisitType.Cancelled || Long(v["statusId"]) == Status.Cancelled;
        var live = visits.Where(v => !IsCancelled(v)).ToList();
        var completed = live.Count(v => Long(v["statusId"]) == Status.Completed);
        var expenses = store.Where("expenses", "userId", userId).ToList();
        return new JsonObject
        {
            ["pendingVisitCount"] = live.Count(v => Long(v["statusId"]) == Status.Pending),
            ["visitSuccessPercenatage"] = live.Count == 0 ? "0%" : $"{Math.Round(100m * completed / live.Count)}%",
            ["cancelledVisitCount"] = visits.Count(IsCancelled),
            ["lateVisitEnteriesCount"] = visits.Count(v => Bool(v["isLateEntry"])),
            ["offlineVisitEnteriesCount"] = visits.Count(v => Bool(v["isOfflineEntry"])),
            ["pendingExpenseRequestCount"] = expenses.Count(e => Long(e["statusId"]) == Status.Pending),
            ["rejectedExpenseRequestCount"] = expenses.Count(e => Long(e["statusId"]) == Status.Rejected),
            ["routeChangeRequestCount"] = plans.Count(p => Long(p["statusId"]) == Status.Pending && Long(p["cancelledStatus"]) == null),
            ["routeCancelRequestCount"] = plans.Count(p => Long(p["cancelledStatus"]) == Status.Pending),
            ["taggedOrderCount"] = (long)store.Where("orders", "userId", userId)
                .Count(o => Long(o["statusId"]) is Status.Pending or Status.PendingForApproval),
        };
    }
}
