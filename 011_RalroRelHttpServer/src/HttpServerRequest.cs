using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace RalroRel.HttpServer
{
    public class HttpServerRequest
    {
        private readonly HttpListenerRequest _request;
        private string _contentBody;

        internal HttpServerRequest(HttpListenerRequest request, string path)
        {
            _request = request;
            Path = path;
            Url = request.Url;
            Method = request.HttpMethod;
            QueryString = request.Url?.Query ?? string.Empty;
            BoundVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var headers = new List<HttpHeader>();
            foreach (string name in request.Headers.AllKeys)
            {
                if (name == null)
                {
                    continue;
                }
                var values = request.Headers.GetValues(name);
                if (values == null)
                {
                    continue;
                }
                foreach (var value in values)
                {
                    headers.Add(new HttpHeader(name, value));
                }
            }
            Headers = headers;
        }

        /// <summary>
        /// The unescaped path below the controller id, always starting with "/": a request for
        /// "/AddAccount/save?code=1" gives "/save".
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The escaped query part of the URL including the leading "?", or an empty string.
        /// </summary>
        public string QueryString { get; }

        public string Method { get; }

        /// <summary>
        /// The full request URL, including the controller id.
        /// </summary>
        public Uri Url { get; }

        public IReadOnlyList<HttpHeader> Headers { get; }

        /// <summary>
        /// Values of the "{name}" segments of the route that matched, unescaped.
        /// </summary>
        public Dictionary<string, string> BoundVariables { get; }

        /// <summary>
        /// Reads the request body as text in the request's encoding (UTF-8 when none is given).
        /// The body is read once and kept, so later calls return the same text.
        /// </summary>
        public string GetContentBody()
        {
            if (_contentBody != null)
            {
                return _contentBody;
            }

            if (!_request.HasEntityBody)
            {
                _contentBody = string.Empty;
                return _contentBody;
            }

            var encoding = _request.ContentEncoding ?? Encoding.UTF8;
            using (var reader = new StreamReader(_request.InputStream, encoding))
            {
                _contentBody = reader.ReadToEnd();
            }
            return _contentBody;
        }
    }
}
