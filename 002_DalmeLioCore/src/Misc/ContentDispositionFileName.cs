/*
 * Extracts a file name from a Content-Disposition header value. ReadParameters splits the header
 * at semicolons outside quotes into lowercase name and value pairs. Parse decodes the first usable
 * filename* as charset'language'percent-encoded text and the first usable filename as plain or
 * MIME encoded-word text. NormalizeFileName then strips directories and control characters from
 * both. The extended form wins, and the result is null when no usable name remains.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalmeLio.Core.Misc
{
    public static class ContentDispositionFileName
    {
        /// <summary>
        /// Example: for attachment; filename="a.txt"; filename*=UTF-8''%C3%A4.txt both names are
        /// read, and the result is ä.txt from filename*.
        /// </summary>
        public static string Parse(string header)
        {
            if (string.IsNullOrWhiteSpace(header))
            {
                return null;
            }

            string plainFileName = null;
            string encodedFileName = null;
            foreach (var parameter in ReadParameters(header))
            {
                // encodedFileName stays null when a value normalizes to nothing, so a later
                // duplicate filename* still gets a chance.
                if (parameter.Key == "filename*" && encodedFileName == null)
                {
                    encodedFileName = NormalizeFileName(DecodeExtendedValue(UnquoteValue(parameter.Value)));
                }
                else if (parameter.Key == "filename" && plainFileName == null)
                {
                    plainFileName = NormalizeFileName(DecodeQuotedText(UnquoteValue(parameter.Value)));
                }
            }

            // If filename* normalized to null, the plain filename is used instead.
            return encodedFileName ?? plainFileName;
        }

        /// <summary>
        /// Segments with no '=' are dropped, such as the leading disposition type attachment.
        /// Values are still quoted when returned here.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> ReadParameters(string header)
        {
            int segmentStart = 0;
            bool inQuotes = false;
            // The extra pass at i == header.Length acts as a closing ';', so the last segment is
            // emitted without a trailing semicolon.
            for (int i = 0; i <= header.Length; i++)
            {
                if (i < header.Length)
                {
                    char current = header[i];
                    // An escaped character inside quotes is skipped, so \" does not end the quoted
                    // run and \; does not split the segment.
                    if (inQuotes && current == '\\' && i + 1 < header.Length)
                    {
                        i++;
                        continue;
                    }

                    if (current == '"')
                    {
                        inQuotes = !inQuotes;
                    }

                    if (inQuotes || current != ';')
                    {
                        continue;
                    }
                }

                int end = i;
                // A trailing carriage return is cut from the segment before name and value are
                // read.
                if (end > segmentStart && header[end - 1] == '\r')
                {
                    end--;
                }

                int nameStart = segmentStart;
                int equals = header.IndexOf('=', nameStart, end - nameStart);
                if (equals > 0)
                {
                    string name = header.Substring(nameStart, equals - nameStart);
                    if (name.Length >= 2 && name[0] == '"' && name[name.Length - 1] == '"')
                    {
                        name = UnquoteValue(name);
                    }
                    else
                    {
                        name = name.Trim(' ', '\t');
                    }
                    // The name is lowercased, so FileName* also matches "filename*" in Parse.
                    yield return new KeyValuePair<string, string>(name.ToLowerInvariant(), header.Substring(equals + 1, end - equals - 1).Trim(' ', '\t'));
                }

                segmentStart = i + 1;
            }
        }

        /// <summary>
        /// Values that do not start with a quote come back unchanged. Reading stops at the first
        /// unescaped closing quote, and text after it is dropped. Example: "a\"b" x gives a"b. Only
        /// \" and \\ are unescaped.
        /// </summary>
        private static string UnquoteValue(string value)
        {
            if (value.Length < 2 || value[0] != '"')
            {
                return value;
            }

            StringBuilder unquoted = new StringBuilder(value.Length);
            for (int i = 1; i < value.Length; i++)
            {
                char current = value[i];
                if (current == '"')
                {
                    break;
                }

                if (current == '\\' && i + 1 < value.Length && (value[i + 1] == '"' || value[i + 1] == '\\'))
                {
                    current = value[++i];
                }
                unquoted.Append(current);
            }

            return unquoted.ToString();
        }

        private static string DecodeExtendedValue(string value)
        {
            // An extended value has the form charset'language'percent-encoded-file-name.
            string[] parts = value.Split(new[] { '\'' }, 3);
            // With fewer than two apostrophes there is no charset part, so the whole value is
            // percent-decoded as UTF-8. The split limit of 3 keeps apostrophes inside the name
            // part.
            if (parts.Length != 3)
            {
                return DecodePercentEncoding(value, '%', Encoding.UTF8);
            }

            // The language part is ignored. Example: UTF-8'en'a%20b decodes to a b.
            return DecodePercentEncoding(parts[2], '%', GetEncoding(parts[0]));
        }

        /// <summary>
        /// Decodes a MIME encoded word of the form =?charset?B|Q?text?=. Anything else comes back
        /// unchanged.
        /// </summary>
        private static string DecodeQuotedText(string value)
        {
            if (!value.StartsWith("=?", StringComparison.Ordinal) || !value.EndsWith("?=", StringComparison.Ordinal))
            {
                return value;
            }

            string[] parts = value.Substring(2, value.Length - 4).Split('?');
            // A '?' inside the encoded text gives more than three parts, so such a value is left
            // undecoded.
            if (parts.Length != 3)
            {
                return value;
            }

            try
            {
                Encoding encoding = GetEncoding(parts[0]);
                switch (parts[1].ToUpperInvariant())
                {
                    case "B":
                        return encoding.GetString(Convert.FromBase64String(parts[2]));
                    // In Q encoding an underscore stands for a space and =XX is a hex byte, so it
                    // reuses the percent decoder with '=' as the escape.
                    case "Q":
                        return DecodePercentEncoding(parts[2].Replace('_', ' '), '=', encoding);
                }
            }
            catch (FormatException)
            {
                // A malformed encoded word is returned as it stands.
            }

            // An encoding letter other than B or Q also reaches this line and returns the input.
            return value;
        }

        /// <summary>
        /// A blank charset, or one Encoding.GetEncoding rejects with ArgumentException, falls back
        /// to UTF-8.
        /// </summary>
        private static Encoding GetEncoding(string charset)
        {
            try
            {
                return string.IsNullOrWhiteSpace(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset.Trim());
            }
            catch (ArgumentException)
            {
                // An unknown charset cannot be decoded safely; prefer UTF-8.
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// Collects bytes first and decodes the whole array once, so a multi-byte character split
        /// over several escapes is rebuilt. Example: %C3%A4 gives bytes C3 A4, which UTF-8 reads as
        /// ä.
        /// </summary>
        private static string DecodePercentEncoding(string value, char escape, Encoding encoding)
        {
            List<byte> bytes = new List<byte>(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char current = value[i];
                // An escape needs two hex digits after it. For a%2 the check fails, and the
                // characters are kept as literal text.
                if (current == escape && i + 2 < value.Length && IsHexDigit(value[i + 1]) && IsHexDigit(value[i + 2]))
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    // A literal character adds its UTF-8 bytes, which are then decoded in the
                    // target encoding along with the escaped bytes.
                    bytes.AddRange(Encoding.UTF8.GetBytes(current.ToString()));
                }
            }

            return encoding.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Accepts ASCII hex digits in either case only.
        /// </summary>
        private static bool IsHexDigit(char value)
        {
            return value >= '0' && value <= '9'
                || value >= 'a' && value <= 'f'
                || value >= 'A' && value <= 'F';
        }

        /// <summary>
        /// Example: ..\dir/a&lt;TAB&gt;b.txt keeps a&lt;TAB&gt;b.txt after the last separator, then
        /// drops the tab to give ab.txt.
        /// </summary>
        private static string NormalizeFileName(string name)
        {
            if (name == null)
            {
                return null;
            }

            // A file name must not carry a directory or control characters.
            int separator = name.LastIndexOfAny(new[] { '/', '\\' });
            if (separator >= 0)
            {
                name = name.Substring(separator + 1);
            }

            StringBuilder value = new StringBuilder(name.Length);
            foreach (char item in name)
            {
                if (!char.IsControl(item))
                {
                    value.Append(item);
                }
            }

            name = value.ToString().Trim();
            // Empty, "." and ".." count as no name, and Parse falls back on a null.
            return name.Length == 0 || name == "." || name == ".." ? null : name;
        }
    }
}
