/*
 * Pairs a path prefix with the delegate that serves requests under it, built by HttpRequestHandler
 * from attributed methods.
 */
using System;

namespace RalroRel.HttpServer
{
    public class HttpGetHandlerInfo
    {
        public HttpGetHandlerInfo(string path, Action<HttpRequestArgs> handler)
        {
            Path = path;
            Handler = handler;
        }

        public Action<HttpRequestArgs> Handler { get; }

        public string Path { get; }
    }
}
