/*
 * A base for HTTP controllers: its constructor gives each instance a random 10-character id, then
 * registers the instance with the HTTP server's static handler list.
 */
namespace DalmeLio.Misc
{
    using System;
    using System.Threading.Tasks;
    using DalmeLio.Core.Misc;
    using RalroRel.HttpServer;

    public abstract class BaseHttpController : IHttpController, IDisposable
    {
        public abstract Task LogRequestError(Exception exception);

        protected BaseHttpController()
        {
            HttpRequestHandlerId = CommonHelper.RandomString(10);
            RalroRel.HttpServer.HttpServer.AddHandler(this);
        }

        public string HttpRequestHandlerId { get; protected set; }

        public abstract void Dispose();
    }
}
