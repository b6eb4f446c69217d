using System;
using System.Net;
using System.Net.Http;

namespace RalroRel
{
    /// <summary>
    /// Thrown by RalroRel.HttpClient when a request fails. Code is the HTTP status, or 0 when no
    /// response arrived (the cause is then the inner exception). Content is the response body of
    /// the failed request, also kept in Data["response"] and Data["Content"].
    /// </summary>
    public class HttpRequestExceptionEx : HttpRequestException
    {
        private readonly WebHeaderCollection _headers;

        public HttpRequestExceptionEx(string message)
            : base(message)
        {
        }

        public HttpRequestExceptionEx(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public HttpRequestExceptionEx(int code, string message, string content, WebHeaderCollection headers)
            : base(message, null, code > 0 ? (HttpStatusCode?)code : null)
        {
            Code = code;
            Content = content;
            _headers = headers;
            if (content != null)
            {
                Data["response"] = content;
                Data["Content"] = content;
            }
        }

        public int Code { get; }

        public string Content { get; }

        /// <summary>
        /// A header of the failed response, or null.
        /// </summary>
        public string GetHeader(string name)
        {
            return _headers?[name];
        }
    }
}
