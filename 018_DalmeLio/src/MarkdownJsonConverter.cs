using System;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Converts a note between the notes editor's block JSON (an object whose ops array holds inserts: a text, or an
/// object naming an image data URI) and markdown or plain text. Text formatting attributes of the editor are
/// not known to this build, so markdown markup is kept as text and attributes are dropped on the way out;
/// images become markdown image links and back.
/// </summary>
internal static class MarkdownJsonConverter
{
    private static readonly Regex ImagePattern = new Regex(@"!\[[^\]]*\]\(([^)\s]+)\)", RegexOptions.Compiled);

    private static string OpsKey => StringTable.Lookup(-1905539657);

    private static string InsertKey => StringTable.Lookup(-1905538393);

    private static string ImageKey => StringTable.Lookup(-1905538216);

    /// <summary>
    /// The note's text in the format of the label: block JSON as stored, plain text, or markdown (the default).
    /// </summary>
    public static string ConvertFromFormat(string stored, string label)
    {
        if (string.IsNullOrEmpty(stored))
            return stored;
        if (string.Equals(label, StringTable.Lookup(-1905538418), StringComparison.OrdinalIgnoreCase))
            return IsBlockJson(stored) ? stored : new JObject { [OpsKey] = TextToJsonArray(stored) }.ToString(Formatting.None);

        bool plainText = string.Equals(label, StringTable.Lookup(-1905538406), StringComparison.OrdinalIgnoreCase);
        var text = new StringBuilder();
        foreach (JToken op in TryParseJsonArray(stored))
        {
            JToken insert = (op as JObject)?[InsertKey];
            if (insert == null)
                continue;
            if (insert.Type == JTokenType.String)
            {
                text.Append((string)insert);
            }
            else if (!plainText && insert is JObject embed && embed[ImageKey] != null)
            {
                text.Append("![](").Append((string)embed[ImageKey]).Append(')');
            }
        }
        return text.ToString();
    }

    /// <summary>
    /// The ops of block JSON (the object or the bare array); any other text becomes text inserts, so nothing of
    /// it is lost. Null or blank gives an empty array.
    /// </summary>
    public static JArray TryParseJsonArray(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return new JArray();

        JToken token = ParseOrNull(text);
        if (token is JArray array)
            return (JArray)array.DeepClone();
        if (token is JObject obj && obj[OpsKey] is JArray ops)
            return (JArray)ops.DeepClone();
        return TextToJsonArray(text);
    }

    /// <summary>
    /// True when the text is the editor's block JSON (an object with an ops array).
    /// </summary>
    public static bool IsBlockJson(string text)
    {
        return ParseOrNull(text) is JObject obj && obj[OpsKey] is JArray;
    }

    /// <summary>
    /// One text insert holding the text (line ends as '\n', ending with one); empty text gives no insert.
    /// </summary>
    public static JArray TextToJsonArray(string text)
    {
        var ops = new JArray();
        if (string.IsNullOrEmpty(text))
            return ops;
        string normalized = text.Replace("\r\n", "\n").Replace('\r', '\n');
        if (!normalized.EndsWith("\n", StringComparison.Ordinal))
            normalized += "\n";
        ops.Add(new JObject { [InsertKey] = normalized });
        return ops;
    }

    /// <summary>
    /// Inserts for markdown: image links (![alt](uri)) become image inserts, the rest text inserts.
    /// </summary>
    public static JArray MarkdownToJson(string markdown)
    {
        var ops = new JArray();
        if (string.IsNullOrEmpty(markdown))
            return ops;

        string normalized = markdown.Replace("\r\n", "\n").Replace('\r', '\n');
        int position = 0;
        foreach (Match match in ImagePattern.Matches(normalized))
        {
            if (match.Index > position)
                ops.Add(new JObject { [InsertKey] = normalized.Substring(position, match.Index - position) });
            ops.Add(new JObject { [InsertKey] = new JObject { [ImageKey] = match.Groups[1].Value } });
            position = match.Index + match.Length;
        }
        string rest = normalized.Substring(position);
        if (!rest.EndsWith("\n", StringComparison.Ordinal))
            rest += "\n";
        ops.Add(new JObject { [InsertKey] = rest });
        return ops;
    }

    private static JToken ParseOrNull(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        string trimmed = text.TrimStart();
        if (!trimmed.StartsWith("{", StringComparison.Ordinal) && !trimmed.StartsWith("[", StringComparison.Ordinal))
            return null;
        try
        {
            return JToken.Parse(text);
        }
        catch (JsonReaderException)
        {
            return null;
        }
    }
}
