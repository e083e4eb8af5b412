// Stand-in for the Facebook SDK's Facebook.MiniJSON.Json, handed on to System.Text.Json:
// objects become Dictionary<string, object>, arrays List<object>, whole numbers long, other numbers double.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { using (JsonDocument doc = JsonDocument.Parse(json)) return Convert(doc.RootElement); }
            catch (JsonException) { return null; }
        }

        public static string Serialize(object value) { return JsonSerializer.Serialize(value); }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
