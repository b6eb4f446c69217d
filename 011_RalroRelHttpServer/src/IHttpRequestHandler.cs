/*
 * Contract for objects whose attributed methods HttpRequestHandler exposes; its Id property
 * returns HttpRequestHandlerId.
 */
namespace RalroRel.HttpServer
{
    public interface IHttpRequestHandler
    {
        string HttpRequestHandlerId { get; }
    }
}
