using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RalroRel;

namespace DalmeLio.S3Core
{
    /// <summary>
    /// AWS Signature Version 4 for the S3 service: signs a request with an Authorization header
    /// (PrepareHttpClient) or a URL with query parameters (CreatePresignedGetUrl).
    /// </summary>
    public class SigV4Signer
    {
        /// <summary>
        /// Every constant here goes into the string to sign. Changing any of them invalidates every
        /// signature.
        /// </summary>
        private const string Algorithm = "AWS4-HMAC-SHA256";
        private const string Service = "s3";
        /// <summary>
        /// The SHA-256 hex of zero bytes. It is the payload hash when the request has no body.
        /// </summary>
        private const string EmptyBodySha256 = "e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855";

        private readonly string _accessKey;
        private readonly string _secretKey;
        private readonly string _region;

        public SigV4Signer(string accessKey, string secretKey, string region)
        {
            _accessKey = accessKey ?? string.Empty;
            _secretKey = secretKey ?? string.Empty;
            // A missing region falls back to us-east-1. The region enters both the credential
            // scope and the signing key, so it must match the bucket's region.
            _region = string.IsNullOrEmpty(region) ? "us-east-1" : region;
        }

        /// <summary>
        /// Adds x-amz-date, x-amz-content-sha256 and the Authorization header to the request. The
        /// signed headers are host, the x-amz-* headers and Content-MD5 / Content-Type when set.
        /// </summary>
        public void PrepareHttpClient(HttpClient client)
        {
            var now = DateTime.UtcNow;
            // amzDate and dateStamp come from the same instant, so the scope's day always equals
            // the day in x-amz-date.
            var amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            var dateStamp = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var uri = new Uri(client.Url);

            // The hash covers the body's UTF-8 bytes, so the body must be sent in that same
            // encoding.
            var payloadHash = client.Body == null ? EmptyBodySha256 : Hex(Sha256(Encoding.UTF8.GetBytes(client.Body)));
            // These headers are added before the loop below so that they are collected and signed
            // too.
            client.AddRequestHeader("x-amz-date", amzDate);
            client.AddRequestHeader("x-amz-content-sha256", payloadHash);

            // Ordinal order of lower-case names is the canonical header order. SignedHeaders is
            // built from the same keys, so the two lists always agree.
            var headers = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["host"] = HostHeader(uri)
            };
            foreach (var header in client.RequestHeaders)
            {
                var name = header.Key.ToLowerInvariant();
                if (name.StartsWith("x-amz-", StringComparison.Ordinal) || name == "content-md5")
                    headers[name] = (header.Value ?? string.Empty).Trim();
            }
            // Content-Type is signed only when a body is sent.
            if (!string.IsNullOrEmpty(client.ContentType) && client.Body != null)
                headers["content-type"] = client.ContentType.Trim();

            var signedHeaders = string.Join(";", headers.Keys);
            // Each header line ends in a newline, which leaves a blank line before the
            // signed-header list. The canonical form requires that blank line.
            var canonicalRequest = string.Join("\n",
                client.Method.ToUpperInvariant(),
                CanonicalPath(uri),
                CanonicalQuery(uri.Query),
                string.Concat(headers.Select(h => h.Key + ":" + h.Value + "\n")),
                signedHeaders,
                payloadHash);

            var scope = $"{dateStamp}/{_region}/{Service}/aws4_request";
            var signature = Sign(dateStamp, StringToSign(amzDate, scope, canonicalRequest));
            client.AddRequestHeader("Authorization",
                $"{Algorithm} Credential={_accessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={signature}");
        }

        /// <summary>
        /// A GET URL anyone can open until it expires (at most seven days), signed in its query.
        /// </summary>
        public string CreatePresignedGetUrl(string url, TimeSpan lifetime)
        {
            var now = DateTime.UtcNow;
            var amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            var dateStamp = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var scope = $"{dateStamp}/{_region}/{Service}/aws4_request";
            // Clamped to between 1 and 604800 seconds (seven days). For example, 30 minutes gives
            // X-Amz-Expires=1800, and 10 days gives 604800.
            var seconds = (long)Math.Min(Math.Max(1, lifetime.TotalSeconds), 604800);

            var uri = new Uri(url);
            var query = "X-Amz-Algorithm=" + Algorithm +
                        "&X-Amz-Credential=" + Uri.EscapeDataString(_accessKey + "/" + scope) +
                        "&X-Amz-Date=" + amzDate +
                        "&X-Amz-Expires=" + seconds.ToString(CultureInfo.InvariantCulture) +
                        "&X-Amz-SignedHeaders=host";
            var existing = uri.Query.TrimStart('?');
            // Parameters already in the URL are kept and signed together with the X-Amz ones.
            var fullQuery = string.IsNullOrEmpty(existing) ? query : existing + "&" + query;

            // Only host is signed, and the payload is marked UNSIGNED-PAYLOAD, so whoever fetches
            // the URL needs no extra headers.
            var canonicalRequest = string.Join("\n",
                "GET",
                CanonicalPath(uri),
                CanonicalQuery(fullQuery),
                "host:" + HostHeader(uri) + "\n",
                "host",
                "UNSIGNED-PAYLOAD");
            var signature = Sign(dateStamp, StringToSign(amzDate, scope, canonicalRequest));

            // The signature goes last and outside the signed query.
            return uri.GetLeftPart(UriPartial.Path) + "?" + fullQuery + "&X-Amz-Signature=" + signature;
        }

        private static string StringToSign(string amzDate, string scope, string canonicalRequest)
        {
            return string.Join("\n", Algorithm, amzDate, scope, Hex(Sha256(Encoding.UTF8.GetBytes(canonicalRequest))));
        }

        private string Sign(string dateStamp, string stringToSign)
        {
            // The signing key is derived as secret, then date, then region, then service, then
            // aws4_request. Another day or region gives another key.
            var key = Hmac(Encoding.UTF8.GetBytes("AWS4" + _secretKey), dateStamp);
            key = Hmac(key, _region);
            key = Hmac(key, Service);
            key = Hmac(key, "aws4_request");
            return Hex(Hmac(key, stringToSign));
        }

        private static string HostHeader(Uri uri)
        {
            // A non-default port stays in the host value, e.g. localhost:9000. Default ports are
            // left out.
            return uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The path as sent, each segment escaped once (the API escapes keys already, so escaped
        /// segments are decoded first).
        /// </summary>
        private static string CanonicalPath(Uri uri)
        {
            var path = uri.AbsolutePath;
            if (string.IsNullOrEmpty(path))
                return "/";
            // Decoding before encoding keeps a segment from being escaped twice: both "a%20b" and
            // "a b" become "a%20b". Splitting on "/" keeps empty segments, so the slashes survive.
            return string.Join("/", path.Split('/').Select(s => Uri.EscapeDataString(Uri.UnescapeDataString(s))));
        }

        /// <summary>
        /// Parameters sorted by name, names and values escaped; a parameter without "=" gets an
        /// empty value ("?delete" signs as "delete=").
        /// </summary>
        private static string CanonicalQuery(string query)
        {
            query = (query ?? string.Empty).TrimStart('?');
            if (query.Length == 0)
                return string.Empty;
            // Empty pairs from "&&" are dropped. Duplicate names are ordered by their escaped
            // values.
            var pairs = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p =>
                {
                    var index = p.IndexOf('=');
                    var name = index < 0 ? p : p.Substring(0, index);
                    var value = index < 0 ? string.Empty : p.Substring(index + 1);
                    return new KeyValuePair<string, string>(
                        Uri.EscapeDataString(Uri.UnescapeDataString(name)),
                        Uri.EscapeDataString(Uri.UnescapeDataString(value)));
                })
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal);
            return string.Join("&", pairs.Select(p => p.Key + "=" + p.Value));
        }

        private static byte[] Sha256(byte[] data)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        private static byte[] Hmac(byte[] key, string data)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
            }
        }

        /// <summary>
        /// Two lower-case hex digits per byte, which is the form used for the payload hash and the
        /// signature.
        /// </summary>
        private static string Hex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }
    }
}
