/*
 * Base for HTTP controllers that, when constructed, take a random 10-character
 * HttpRequestHandlerId and register with HttpServer; subclasses supply request-error logging and
 * disposal.
 */
using System;
using System.Threading.Tasks;
using DalmeLio.Core.Misc;
using RalroRel.HttpServer;

namespace DalmeLio.Misc
{
    public abstract class BaseHttpController : IHttpController, IDisposable
    {
        protected BaseHttpController()
        {
            HttpRequestHandlerId = CommonHelper.RandomString(10);
            HttpServer.AddHandler(this);
        }

        public abstract Task LogRequestError(Exception exception);
        public string HttpRequestHandlerId { get; protected set; }
        
        public abstract void Dispose();
    }
}
