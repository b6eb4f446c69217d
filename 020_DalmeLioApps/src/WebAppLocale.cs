using System.Collections.Generic;
using DalmeLio.Core.Localization;
using Newtonsoft.Json.Linq;

namespace DalmeLio.Apps
{
    /// <summary>
    /// Hands a web app's page its texts in the current language.
    /// </summary>
    public static class WebAppLocale
    {
        /// <summary>
        /// A JSON object with one property per key, whose value is the text of prefix + key, e.g.
        /// {"Undo":"Undo",...} for the keys "Undo",... under the prefix "TuiImageEditor.".
        /// </summary>
        public static string BuildJson(string prefix, IEnumerable<string> keys)
        {
            var result = new JObject();
            foreach (var key in keys)
            {
                if (string.IsNullOrEmpty(key))
                    continue;
                result[key] = Loc.Get((prefix ?? string.Empty) + key);
            }
            return result.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
