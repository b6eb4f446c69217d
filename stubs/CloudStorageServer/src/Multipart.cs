// Part of the local replacement for the cloud storage providers' HTTP APIs (see CloudServer.cs).
using System;
using System.Collections.Generic;
using System.Text;

namespace CloudStorageServer
{
    /// <summary>
    /// The parts of a multipart/form-data (or multipart/related) body: headers and content of each.
    /// </summary>
    internal sealed class MultipartPart
    {
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public byte[] Content { get; set; }

        /// <summary>A parameter of Content-Disposition, e.g. "name" or "filename"; null when absent.</summary>
        public string Disposition(string parameter)
        {
            if (!Headers.TryGetValue("Content-Disposition", out var value))
                return null;
            foreach (var piece in value.Split(';'))
            {
                var trimmed = piece.Trim();
                var index = trimmed.IndexOf('=');
                if (index > 0 && trimmed.Substring(0, index).Trim().Equals(parameter, StringComparison.OrdinalIgnoreCase))
                    return trimmed.Substring(index + 1).Trim().Trim('"');
            }
            return null;
        }

        public static List<MultipartPart> Parse(string contentType, byte[] body)
        {
            var boundaryIndex = (contentType ?? string.Empty).IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (boundaryIndex < 0)
                throw new StoreException(400, "The multipart body has no boundary.");
            var boundary = contentType.Substring(boundaryIndex + 9).Split(';')[0].Trim().Trim('"');
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var parts = new List<MultipartPart>();

            var position = IndexOf(body, delimiter, 0);
            while (position >= 0)
            {
                position += delimiter.Length;
                if (position + 1 < body.Length && body[position] == '-' && body[position + 1] == '-')
                    break;
                // Skip the line break after the delimiter.
                if (position + 1 < body.Length && body[position] == '\r' && body[position + 1] == '\n')
                    position += 2;
                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), position);
                var next = IndexOf(body, delimiter, position);
                if (next < 0)
                    break;
                var part = new MultipartPart();
                int contentStart;
                if (headerEnd >= 0 && headerEnd < next)
                {
                    var headerText = Encoding.UTF8.GetString(body, position, headerEnd - position);
                    foreach (var line in headerText.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var colon = line.IndexOf(':');
                        if (colon > 0)
                            part.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    contentStart = headerEnd + 4;
                }
                else
                {
                    contentStart = position;
                }
                // The content ends before the line break that precedes the next delimiter.
                var contentEnd = next;
                if (contentEnd >= 2 && body[contentEnd - 2] == '\r' && body[contentEnd - 1] == '\n')
                    contentEnd -= 2;
                part.Content = new byte[Math.Max(0, contentEnd - contentStart)];
                Array.Copy(body, contentStart, part.Content, 0, part.Content.Length);
                parts.Add(part);
                position = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (var i = start; i <= data.Length - pattern.Length; i++)
            {
                var match = true;
                for (var j = 0; j < pattern.Length; j++)
                {
                    if (data[i + j] != pattern[j])
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                    return i;
            }
            return -1;
        }
    }
}
