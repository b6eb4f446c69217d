/*
 * An immutable header name and value; a repeated request header becomes several instances.
 */
namespace RalroRel.HttpServer
{
    public class HttpHeader
    {
        public HttpHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
