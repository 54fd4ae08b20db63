// Stand-in for the MiniJson that ships with Futile (global Json and
// MiniJsonExtensions), and for the MiniJSON namespace of Calvin Rien's copy;
// both hand on to System.Text.Json and give MiniJson's types: Dictionary<string,
// object>, List<object>, string, long, double, bool and null.
using System.Collections.Generic;
using System.Text.Json;

public static class Json
{
    // null when the text is not JSON, as MiniJson
    public static object Deserialize(string json)
    {
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return Convert(doc.RootElement);
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string Serialize(object obj)
    {
        return JsonSerializer.Serialize(obj);
    }

    static object Convert(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                Dictionary<string, object> d = new Dictionary<string, object>();
                foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
                return d;
            case JsonValueKind.Array:
                List<object> l = new List<object>();
                foreach (JsonElement i in e.EnumerateArray()) l.Add(Convert(i));
                return l;
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                long n;
                return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}

public static class MiniJsonExtensions
{
    public static string toJson(this Dictionary<string, object> obj)
    {
        return Json.Serialize(obj);
    }
}

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return global::Json.Deserialize(json); }
        public static string Serialize(object obj) { return global::Json.Serialize(obj); }
    }
}
