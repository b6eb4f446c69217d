/*
 * Builds the success and failure objects that tools return, and reads tool arguments leniently. A
 * missing or JSON-null argument counts as absent, and numbers or booleans sent as strings are
 * parsed.
 */
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// The shape of every tool result, <c>{"ok":true,"data":…}</c> or
    /// <c>{"ok":false,"error":{"code":…,"message":…}}</c>, and typed reads of tool arguments.
    /// </summary>
    public static class McpEnvelope
    {
        public static JObject Ok(JToken data)
        {
            // A null data becomes an explicit JSON null, so a success envelope always has a "data"
            // member.
            return new JObject { ["ok"] = true, ["data"] = data ?? JValue.CreateNull() };
        }

        public static JObject Fail(string code, string message)
        {
            return new JObject { ["ok"] = false, ["error"] = new JObject { ["code"] = code, ["message"] = message } };
        }

        /// <summary>
        /// Only a real boolean true counts as success. A null envelope, a missing "ok" or the
        /// string "true" all give false.
        /// </summary>
        public static bool IsOk(JObject envelope) => envelope?["ok"]?.Type == JTokenType.Boolean && (bool)envelope["ok"];

        public static string Str(JToken args, string name)
        {
            var value = Get(args, name);
            // A non-string value comes back as its JSON text, e.g. the number 5 becomes "5".
            return value == null || value.Type == JTokenType.Null ? null : value.Type == JTokenType.String ? (string)value : value.ToString();
        }

        public static int Int(JToken args, string name, int defaultValue)
        {
            var value = Get(args, name);
            if (value == null) return defaultValue;
            // Numbers of either kind are cast to int. Anything else is read as text, so "25" gives
            // 25 and "abc" gives the default.
            if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float) return (int)value;
            return int.TryParse((string)value, out var parsed) ? parsed : defaultValue;
        }

        public static bool Bool(JToken args, string name, bool defaultValue)
        {
            var value = Get(args, name);
            if (value == null) return defaultValue;
            if (value.Type == JTokenType.Boolean) return (bool)value;
            return bool.TryParse((string)value, out var parsed) ? parsed : defaultValue;
        }

        private static JToken Get(JToken args, string name)
        {
            // Arguments that are not a JSON object, such as an array, a bare value or null, yield
            // no value, so every reader falls back to null or its default.
            var value = (args as JObject)?[name];
            return value == null || value.Type == JTokenType.Null ? null : value;
        }
    }
}
