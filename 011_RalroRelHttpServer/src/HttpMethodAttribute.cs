using System;

namespace RalroRel.HttpServer
{
    /// <summary>
    /// Marks a public method of an IHttpController as the handler for one HTTP method and path.
    /// The path is relative to the controller id; "*" matches the rest of the path and "{name}"
    /// matches one segment, which is then found in HttpServerRequest.BoundVariables.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class HttpMethodAttribute : Attribute
    {
        public HttpMethodAttribute(string method, string path)
        {
            Method = method;
            Path = path;
        }

        public string Method { get; }

        public string Path { get; }
    }
}
