/*
 * Attribute that marks a handler method as serving GET requests under a path prefix.
 */
using System;

namespace RalroRel.HttpServer
{
    public class HttpGetAttribute : Attribute
    {
        public HttpGetAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
