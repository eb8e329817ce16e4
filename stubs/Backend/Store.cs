// Stands in for the app's backend, which can't be had here: the in-memory store behind the
// stub server. Records are JsonObjects kept in named sections ("users", "clients", "visits", ...),
// seeded from data.json, one top-level array per section (keys starting with '_' are notes and are
// skipped). A section that the file lacks starts empty, so a new endpoint can add records of a new
// kind without touching the loader.

using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend;

public sealed class Store
{
    readonly Dictionary<string, JsonArray> sections = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, long> tokens = new(StringComparer.Ordinal);

    /// <summary>Handlers take this lock around every read or change, since JsonNode is not thread-safe.</summary>
    public object Sync { get; } = new();

    public static Store Load(string path)
    {
        var store = new Store();
        var root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject
                   ?? throw new InvalidDataException($"{path}: the top level must be an object of sections");
        foreach (var (name, value) in root)
        {
            if (name.StartsWith('_')) continue; // "_comment" and the like
            if (value is not JsonArray array)
                throw new InvalidDataException($"{path}: section '{name}' must be an array of records");
            store.sections[name] = (JsonArray)array.DeepClone();
        }
        return store;
    }

    public IEnumerable<string> SectionNames => sections.Keys;

    /// <summary>The records of one section; an unknown section is created empty.</summary>
    public JsonArray Section(string name)
    {
        if (!sections.TryGetValue(name, out var array))
            sections[name] = array = new JsonArray();
        return array;
    }

    public IEnumerable<JsonObject> All(string section) => Section(section).OfType<JsonObject>();

    public IEnumerable<JsonObject> Where(string section, string field, long value) =>
        All(section).Where(r => Long(r[field]) == value);

    public JsonObject Find(string section, long id, string idField = "id") =>
        All(section).FirstOrDefault(r => Long(r[idField]) == id);

    public long NextId(string section, string idField = "id") =>
        All(section).Select(r => Long(r[idField]) ?? 0).DefaultIfEmpty(0).Max() + 1;

    /// <summary>Adds a record, giving it the next id when it has none, and returns it.</summary>
    public JsonObject Add(string section, JsonObject record, string idField = "id")
    {
        if ((Long(record[idField]) ?? 0) == 0)
            record[idField] = NextId(section, idField);
        Section(section).Add(record);
        return record;
    }

    public JsonObject User(long userId) => Find("users", userId, "userId");

    // ---- tokens: login issues one, every other call must send it back ----

    public string IssueToken(long userId)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        tokens[token] = userId;
        return token;
    }

    public long? UserOfToken(string token) =>
        !string.IsNullOrEmpty(token) && tokens.TryGetValue(token, out var id) ? id : null;

    public bool RevokeToken(string token) => token != null && tokens.Remove(token);

    public IReadOnlyDictionary<string, long> Tokens => tokens;

    // ---- reading values of records, whatever JSON kind they came in as ----

    public static long? Long(JsonNode node)
    {
        if (node is not JsonValue v) return null;
        var kind = v.GetValueKind();
        if (kind == JsonValueKind.Number)
            return decimal.TryParse(v.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (long)d : null;
        if (kind == JsonValueKind.String)
            return long.TryParse(v.GetValue<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? l : null;
        return null;
    }

    public static decimal? Dec(JsonNode node) =>
        node is JsonValue v && decimal.TryParse(v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString(),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

    public static string Str(JsonNode node) => node is JsonValue v
        ? v.GetValueKind() switch
        {
            JsonValueKind.String => v.GetValue<string>(),
            JsonValueKind.Null => null,
            _ => v.ToJsonString(),
        }
        : null;

    public static bool Bool(JsonNode node) => node is JsonValue v && v.GetValueKind() == JsonValueKind.True;

    public static DateTime? Date(JsonNode node) =>
        DateTime.TryParse(Str(node), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    public static IEnumerable<long> Longs(JsonNode node) =>
        node is JsonArray a ? a.Select(Long).Where(x => x.HasValue).Select(x => x.Value) : Enumerable.Empty<long>();

    public static JsonNode Clone(JsonNode node) => node?.DeepClone();
}
