// Stand-in for MiniJSON (headless): Deserialize/Serialize handed on to System.Text.Json, giving MiniJSON's shapes (Dictionary<string,object>, List<object>, long, double, string, bool, null).
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON {
    public static class Json {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // Like MiniJSON, text that is not JSON gives null.
        public static object Deserialize(string json) {
            if (json == null) return null;
            try {
                using (JsonDocument doc = JsonDocument.Parse(json)) {
                    return ToObject(doc.RootElement);
                }
            } catch (JsonException) {
                return null;
            }
        }

        /// <summary>
        /// Hands any object to System.Text.Json, which writes its public properties. MiniJSON
        /// writes numbers, strings, bools, lists and dictionaries the same way, but writes any
        /// other object as the string of its ToString().
        /// </summary>
        public static string Serialize(object obj) {
            return JsonSerializer.Serialize(obj, options);
        }

        static object ToObject(JsonElement e) {
            switch (e.ValueKind) {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) {
                        dict[p.Name] = ToObject(p.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
