// Stands in for the maps web service, which can't be had here: the three calls of the app's
// APIManager (place autocomplete JSON, geocode XML by position, geocode JSON by place id), answered
// in the service's own shapes (snake_case, no envelope) from the "places" seed section. A place is
// { placeId, mainText, locality, state, postalCode, lat, lng, types }; the key and the other
// query parameters the app sends are not checked.

using System.Globalization;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using static Backend.Store;

namespace Backend;

public static partial class BackendServer
{
    static void MapMaps(WebApplication app, Store store)
    {
        // MapListOfSuggestionModel: the places whose description contains the input.
        app.MapGet("/maps/api/place/autocomplete/json", (HttpRequest req) =>
        {
            lock (store.Sync)
            {
                var text = req.Query["input"].ToString().Trim();
                if (string.IsNullOrEmpty(text)) return MapsJson(new JsonObject { ["predictions"] = new JsonArray(), ["status"] = "INVALID_REQUEST" });
                // Predictions come from a case-insensitive substring test on the built description
                // and keep seed order, whereas the real service ranks its own matches.
                var found = store.All("places").Where(p => PlaceDescription(p).Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
                return MapsJson(new JsonObject
                {
                    ["predictions"] = List(found, p => Prediction(p, text)),
                    ["status"] = found.Count == 0 ? "ZERO_RESULTS" : "OK",
                });
            }
        });

        // The XML geocode answer for a position: the places nearest first (the app reads the first formatted_address).
        app.MapGet("/maps/api/geocode/xml", (HttpRequest req) =>
        {
            lock (store.Sync)
            {
                var parts = req.Query["latlng"].ToString().Split(',');
                var root = new XElement("GeocodeResponse");
                if (parts.Length != 2
                    || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                {
                    root.Add(new XElement("status", "INVALID_REQUEST"));
                }
                else
                {
                    // Every seeded place is ranked by squared degree distance and the closest five
                    // are returned however far away they lie, whereas the real geocoder answers
                    // with addresses at the given point.
                    var nearest = store.All("places")
                        .OrderBy(p => Math.Pow((double)(Dec(p["lat"]) ?? 0) - lat, 2) + Math.Pow((double)(Dec(p["lng"]) ?? 0) - lng, 2))
                        .Take(5).ToList();
                    root.Add(new XElement("status", nearest.Count == 0 ? "ZERO_RESULTS" : "OK"));
                    foreach (var p in nearest)
                    {
                        var geocode = PlaceResult(p);
                        var location = geocode["geometry"]["location"];
                        root.Add(new XElement("result",
                            ((JsonArray)geocode["types"]).Select(t => new XElement("type", Str(t))),
                            new XElement("formatted_address", Str(geocode["formatted_address"])),
                            ((JsonArray)geocode["address_components"]).Select(c => new XElement("address_component",
                                new XElement("long_name", Str(c["long_name"])),
                                new XElement("short_name", Str(c["short_name"])),
                                ((JsonArray)c["types"]).Select(t => new XElement("type", Str(t))))),
                            new XElement("geometry",
                                new XElement("location", new XElement("lat", Str(location["lat"])), new XElement("lng", Str(location["lng"]))),
                                new XElement("location_type", Str(geocode["geometry"]["location_type"]))),
                            new XElement("place_id", Str(geocode["place_id"]))));
                    }
                }
                return Results.Content(new XDocument(new XDeclaration("1.0", "UTF-8", null), root).Declaration + "\n" + root, "application/xml; charset=UTF-8");
            }
        });

        // MapAddressesModel: the one place of the id.
        app.MapGet("/maps/api/geocode/json", (HttpRequest req) =>
        {
            lock (store.Sync)
            {
                var place_id = req.Query["place_id"].ToString();
                if (string.IsNullOrEmpty(place_id)) return MapsJson(new JsonObject { ["results"] = new JsonArray(), ["status"] = "INVALID_REQUEST" });
                var place = store.All("places").FirstOrDefault(p => Str(p["placeId"]) == place_id);
                return MapsJson(place == null
                    ? new JsonObject { ["results"] = new JsonArray(), ["status"] = "NOT_FOUND" }
                    : new JsonObject { ["results"] = new JsonArray(PlaceResult(place)), ["status"] = "OK" });
            }
        });
    }

    static IResult MapsJson(JsonObject answer) => Results.Content(answer.ToJsonString(), "application/json; charset=UTF-8");

    static string PlaceSecondary(JsonObject p) => $"{Str(p["locality"])}, {Str(p["state"])}, India";

    static string PlaceDescription(JsonObject p) => $"{Str(p["mainText"])}, {PlaceSecondary(p)}";

    /// <summary>Prediction, the input's match marked in the description and the main text.</summary>
    static JsonNode Prediction(JsonObject p, string input)
    {
        var description = PlaceDescription(p);
        var mainText = Str(p["mainText"]) ?? "";
        var at = description.IndexOf(input, StringComparison.OrdinalIgnoreCase);
        var inMain = mainText.IndexOf(input, StringComparison.OrdinalIgnoreCase);
        var terms = new JsonArray();
        var offset = 0;
        foreach (var term in description.Split(", "))
        {
            terms.Add(new JsonObject { ["offset"] = offset, ["value"] = term });
            offset += term.Length + 2;
        }
        return new JsonObject
        {
            ["description"] = description,
            ["id"] = Clone(p["placeId"]),
            ["matched_substrings"] = new JsonArray(new JsonObject { ["length"] = input.Length, ["offset"] = at }),
            ["place_id"] = Clone(p["placeId"]),
            ["reference"] = Clone(p["placeId"]),
            ["structured_formatting"] = new JsonObject
            {
                ["main_text"] = mainText,
                ["main_text_matched_substrings"] = inMain < 0 ? new JsonArray() : new JsonArray(new JsonObject { ["length"] = input.Length, ["offset"] = inMain }),
                ["secondary_text"] = PlaceSecondary(p),
            },
            ["terms"] = terms,
            ["types"] = Clone(p["types"]) ?? new JsonArray(),
        };
    }

    /// <summary>Result: the place's address, its parts and its position.</summary>
    static JsonObject PlaceResult(JsonObject p)
    {
        double lat = (double)(Dec(p["lat"]) ?? 0), lng = (double)(Dec(p["lng"]) ?? 0);
        JsonObject Component(string longName, string shortName, params string[] types) => new()
        {
            ["long_name"] = longName, ["short_name"] = shortName, ["types"] = new JsonArray(types.Select(t => (JsonNode)t).ToArray()),
        };
        JsonObject Point(double la, double ln) => new() { ["lat"] = la, ["lng"] = ln };
        var components = new JsonArray(Component(Str(p["mainText"]), Str(p["mainText"]), "route"));
        foreach (var part in (Str(p["locality"]) ?? "").Split(", ", StringSplitOptions.RemoveEmptyEntries).Reverse().Skip(1))
            components.Add(Component(part, part, "sublocality", "political"));
        var city = (Str(p["locality"]) ?? "").Split(", ").Last();
        components.Add(Component(city, city, "locality", "political"));
        // Only Maharashtra gets an abbreviated short name here, and any other state repeats its
        // full name, whereas the real geocoder abbreviates Indian states.
        components.Add(Component(Str(p["state"]), Str(p["state"]) == "Maharashtra" ? "MH" : Str(p["state"]), "administrative_area_level_1", "political"));
        components.Add(Component("India", "IN", "country", "political"));
        components.Add(Component(Str(p["postalCode"]), Str(p["postalCode"]), "postal_code"));
        // Location type is always GEOMETRIC_CENTER and the viewport is always a box 0.0013 degrees
        // each way around the point, whereas the real service sets both per result.
        return new JsonObject
        {
            ["address_components"] = components,
            ["formatted_address"] = $"{Str(p["mainText"])}, {Str(p["locality"])}, {Str(p["state"])} {Str(p["postalCode"])}, India",
            ["geometry"] = new JsonObject
            {
                ["location"] = Point(lat, lng),
                ["location_type"] = "GEOMETRIC_CENTER",
                ["viewport"] = new JsonObject { ["northeast"] = Point(lat + 0.0013, lng + 0.0013), ["southwest"] = Point(lat - 0.0013, lng - 0.0013) },
            },
            ["place_id"] = Clone(p["placeId"]),
            ["plus_code"] = null,
            ["types"] = Clone(p["types"]) ?? new JsonArray(),
        };
    }
}
