// Stand-in for the Facebook SDK's MiniJSON: hands on to System.Text.Json and gives the types that
// MiniJSON gives.
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Gives Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool, or
        /// null, also for text that is not JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            if(json == null)
                return null;

            try
            {
                using(var document = JsonDocument.Parse(json))
                    return ToObject(document.RootElement);
            }
            catch(JsonException)
            {
                return null;
            }
        }

        static object ToObject(JsonElement element)
        {
            switch(element.ValueKind)
            {
                case JsonValueKind.Object:
                    return element.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt64(out long number) ? (object)number : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj, options);
        }
    }
}
