// Stands in for the app's backend, which can't be had here: the calls of one part of the app.
// Leads: the user's leads (section "leads", their status named from "leadStatuses"), the lookups
// of the new-lead form, and adding leads (a new lead starts Pending).

using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    /// <summary>Leads per page of GetLeadListByUserId, newest first.</summary>
    const int LeadPageSize = 10;

    static void MapLeads(WebApplication app, Store store)
    {
        app.MapGet("/Status/GetStatusList", (HttpRequest req) => Authed(store, req, user => Ok(List(store.All("leadStatuses"), DropDown))));

        app.MapGet("/Client/GetClientTypeList", (HttpRequest req) => Authed(store, req, user => Ok(List(store.All("clientTypes"), DropDown))));

        app.MapGet("/Client/GetClientSubTypeList", (HttpRequest req) => Authed(store, req, user => Ok(List(store.All("clientSubTypes"), DropDown))));

        app.MapGet("/Lead/GetSpecializationList", (HttpRequest req) => Authed(store, req, user => Ok(List(store.All("specializations"), DropDown))));

        // LeadRequestModel: userId (the token's own), optional statusId, leadTypeId and leadName, and the page.
        app.MapPost("/Lead/GetLeadListByUserId", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                if (body == null) return Fail(400, "Request body is required");
                if (Long(body["userId"]) != Long(user["userId"])) return Fail(403, "Forbidden");
                long? statusId = Long(body["statusId"]), typeId = Long(body["leadTypeId"]);
                var name = Str(body["leadName"])?.Trim();
                var page = Math.Max(1, Long((body["pagingParameterViewModel"] as JsonObject)?["pageNumber"]) ?? 1);
                var leads = store.Where("leads", "userId", Long(user["userId"]).Value)
                    .Where(l => statusId == null || Long(l["statusId"]) == statusId)
                    .Where(l => typeId == null || Long(l["leadTypeId"]) == typeId)
                    .Where(l => string.IsNullOrEmpty(name) || (Str(l["name"]) ?? "").Contains(name, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(l => Long(l["id"]))
                    .Skip((int)(page - 1) * LeadPageSize).Take(LeadPageSize);
                return Ok(List(leads, l => LeadView(store, l)));
            });
        });

        // LeadListModel: lstLeadViewApiModel, the leads to add (the app sends one, or one per queued offline entry).
        app.MapPost("/Lead/AddLead", async (HttpRequest req) =>
        {
            var body = await ReadBody(req);
            return Authed(store, req, user =>
            {
                var leads = (body?["lstLeadViewApiModel"] as JsonArray)?.OfType<JsonObject>().ToList();
                if (leads == null || leads.Count == 0) return Fail(400, "No lead to add");
                var userId = Long(user["userId"]).Value;
                foreach (var l in leads)
                {
                    if (Long(l["userId"]) != userId) return Fail(403, "Forbidden");
                    var refusal = LeadRefusal(store, l);
                    if (refusal != null) return Fail(400, refusal);
                }
                var added = leads.Select(l => store.Add("leads", new JsonObject
                {
                    ["userId"] = userId,
                    ["createdBy"] = userId,
                    ["name"] = Str(l["name"]).Trim(),
                    ["leadTypeId"] = Long(l["leadTypeId"]),
                    ["leadSubTypeId"] = Long(l["leadSubTypeId"]),
                    ["specializationId"] = Long(l["specializationId"]) is long s and > 0 ? s : null,
                    ["latitude"] = Clone(l["latitude"]),
                    ["longitude"] = Clone(l["longitude"]),
                    ["mobile1"] = Str(l["mobile1"]),
                    ["mobile2"] = Str(l["mobile2"]),
                    ["landline"] = Str(l["landline"]),
                    ["emailId"] = Str(l["emailId"]),
                    ["pan"] = Str(l["pan"]),
                    ["panFileName"] = Str(l["panFileName"]),
                    ["panNumber"] = Str(l["panNumber"]),
                    ["fssi"] = Str(l["fssi"]),
                    ["fssiFileName"] = Str(l["fssiFileName"]),
                    ["fssiNumber"] = Str(l["fssiNumber"]),
                    ["fssiExpiryDate"] = Date(l["fssiExpiryDate"])?.ToString("s", System.Globalization.CultureInfo.InvariantCulture),
                    ["pinCode"] = Str(l["pinCode"]),
                    ["statusId"] = Status.Pending,
                    ["postedDate"] = Str(l["postedDate"]) ?? Day(DateTime.Today),
                })).ToList();
                return Ok(List(added, l => LeadView(store, l)), "Lead added successfully");
            });
        });
    }

    static bool TenDigits(string s) => s != null && s.Length == 10 && s.All(char.IsAsciiDigit);

    /// <summary>Why a lead can't be added, or null: the fields the app's form requires.</summary>
    static string LeadRefusal(Store store, JsonObject l)
    {
        if (string.IsNullOrWhiteSpace(Str(l["name"]))) return "Name is required";
        if (store.Find("clientTypes", Long(l["leadTypeId"]) ?? 0) == null) return "Unknown lead type";
        if (store.Find("clientSubTypes", Long(l["leadSubTypeId"]) ?? 0) == null) return "Unknown lead sub-type";
        if (Long(l["specializationId"]) is long s and > 0 && store.Find("specializations", s) == null) return "Unknown specialization";
        if (!TenDigits(Str(l["mobile1"]))) return "Mobile number 1 must have 10 digits";
        if (!string.IsNullOrEmpty(Str(l["mobile2"])) && !TenDigits(Str(l["mobile2"]))) return "Mobile number 2 must have 10 digits";
        if (string.IsNullOrWhiteSpace(Str(l["emailId"])) || !Str(l["emailId"]).Contains('@')) return "A valid e-mail address is required";
        return null;
    }

    /// <summary>LeadsModel, its names taken from the lookups.</summary>
    static JsonNode LeadView(Store store, JsonObject l) => new JsonObject
    {
        ["leadId"] = Clone(l["id"]),
        ["userId"] = Clone(l["userId"]),
        ["createdBy"] = Clone(l["createdBy"]),
        ["name"] = Clone(l["name"]),
        ["leadTypeId"] = Clone(l["leadTypeId"]),
        ["leadType"] = Clone(store.Find("clientTypes", Long(l["leadTypeId"]) ?? 0)?["name"]),
        ["leadSubTypeId"] = Clone(l["leadSubTypeId"]),
        ["leadSubType"] = Clone(store.Find("clientSubTypes", Long(l["leadSubTypeId"]) ?? 0)?["name"]),
        ["specializationId"] = Clone(l["specializationId"]),
        ["latitude"] = Dec(l["latitude"]) ?? 0,
        ["longitude"] = Dec(l["longitude"]) ?? 0,
        ["mobile1"] = Clone(l["mobile1"]),
        ["mobile2"] = Clone(l["mobile2"]),
        ["landline"] = Clone(l["landline"]),
        ["emailId"] = Clone(l["emailId"]),
        ["pan"] = Clone(l["pan"]),
        ["panFileName"] = Clone(l["panFileName"]),
        ["panNumber"] = Clone(l["panNumber"]),
        ["fssi"] = Clone(l["fssi"]),
        ["fssiFileName"] = Clone(l["fssiFileName"]),
        ["fssiNumber"] = Clone(l["fssiNumber"]),
        ["fssiExpiryDate"] = Clone(l["fssiExpiryDate"]),
        ["pinCode"] = Clone(l["pinCode"]),
        ["currentStatus"] = Clone(store.Find("leadStatuses", Long(l["statusId"]) ?? 0)?["name"]),
        ["postedDate"] = Clone(l["postedDate"]),
    };
}
