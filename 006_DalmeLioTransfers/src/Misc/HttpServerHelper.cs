using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using RalroRel.HttpServer;

namespace DalmeLio.Transfers.Misc
{
    /// <summary>
    /// Serves the content of a storage file as the response of a local HTTP request, read through
    /// the file account's TransferApi. A single "Range: bytes=" request is answered with 206 and
    /// that part when the account reads ranges. With variables the file is read as UTF-8 text and
    /// every "{{name}}" is replaced by its value before it is sent.
    /// </summary>
    public static class HttpServerHelper
    {
        public static async Task Write(FileEntryBase file, HttpRequestArgs args, Dictionary<string, string> vars = null)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var account = AccountsProvider.Instance?.Get(file.AccountId)
                          ?? throw new InvalidOperationException($"No account {file.AccountId} for {file.Name}.");
            var api = TransferApiProvider.GetTransferApi(account);
            // A copy, so the download address found here is not written into the caller's entry.
            var item = new TransferFile(file.ShallowCopy());
            if (string.IsNullOrEmpty(item.DownloadUrl))
                item.DownloadUrl = await api.GetDownloadUri(item).ConfigureAwait(false);
            var contentType = file.MimeType ?? "application/octet-stream";

            if (vars != null && vars.Count > 0)
            {
                string text;
                using (var stream = await api.GetDownloadStream(item).ConfigureAwait(false))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    text = await reader.ReadToEndAsync().ConfigureAwait(false);
                }
                foreach (var pair in vars.Where(p => !string.IsNullOrEmpty(p.Key)))
                    text = text.Replace("{{" + pair.Key + "}}", pair.Value ?? string.Empty);
                args.Response.WriteString(text, contentType);
                return;
            }

            var size = file.Size;
            var range = GetRange(args.Request, size);
            if (range.HasValue && api.SupportsChunkedDownload)
            {
                var (start, end) = range.Value;
                var length = end - start + 1;
                args.Response.StatusCode = 206;
                args.Response.Headers.Add(new HttpHeader("Content-Type", contentType));
                args.Response.Headers.Add(new HttpHeader("Accept-Ranges", "bytes"));
                args.Response.Headers.Add(new HttpHeader("Content-Range", $"bytes {start}-{end}/{size}"));
                args.Response.Headers.Add(new HttpHeader("Content-Length", length.ToString()));
                using (var stream = await api.GetDownloadStream(item, start, length).ConfigureAwait(false))
                {
                    await Task.Run(() => args.Response.Write(stream)).ConfigureAwait(false);
                }
                return;
            }

            args.Response.Headers.Add(new HttpHeader("Content-Type", contentType));
            if (size > 0 && api.SupportsChunkedDownload)
            {
                args.Response.Headers.Add(new HttpHeader("Accept-Ranges", "bytes"));
                args.Response.Headers.Add(new HttpHeader("Content-Length", size.ToString()));
            }
            using (var stream = await api.GetDownloadStream(item).ConfigureAwait(false))
            {
                await Task.Run(() => args.Response.Write(stream)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The one byte range asked for ("bytes=a-b", "bytes=a-", "bytes=-n") within a file of
        /// known size; null for no range, several ranges or one outside the file.
        /// </summary>
        private static (long Start, long End)? GetRange(HttpServerRequest request, long size)
        {
            if (size <= 0 || request?.Headers == null)
                return null;
            var header = request.Headers.FirstOrDefault(h => string.Equals(h.Name, "Range", StringComparison.OrdinalIgnoreCase))?.Value;
            if (string.IsNullOrWhiteSpace(header) || !header.Trim().StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
                return null;
            var spec = header.Trim().Substring(6);
            if (spec.Contains(','))
                return null;
            var parts = spec.Split('-');
            if (parts.Length != 2)
                return null;

            long start, end;
            if (parts[0].Length == 0)
            {
                if (!long.TryParse(parts[1], out var suffix) || suffix <= 0)
                    return null;
                start = Math.Max(0, size - suffix);
                end = size - 1;
            }
            else
            {
                if (!long.TryParse(parts[0], out start))
                    return null;
                end = parts[1].Length == 0 ? size - 1 : long.TryParse(parts[1], out var last) ? Math.Min(last, size - 1) : -1;
            }
            if (start < 0 || end < start || start >= size)
                return null;
            return (start, end);
        }
    }
}
