using System;
using System.Threading.Tasks;

namespace RalroRel.HttpServer
{
    /// <summary>
    /// A controller registered with HttpServer.AddHandler. Requests whose first path segment equals
    /// HttpRequestHandlerId reach the controller's public methods marked with HttpMethodAttribute.
    /// </summary>
    public interface IHttpController : IHttpRequestHandler
    {
        /// <summary>
        /// Called when one of the controller's handler methods throws.
        /// </summary>
        Task LogRequestError(Exception exception);
    }
}
