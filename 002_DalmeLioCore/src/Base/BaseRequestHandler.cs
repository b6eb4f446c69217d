using MediatR;
using Serilog;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Shared base for request handlers that holds the Serilog logger.
    /// </summary>
    public abstract class BaseRequestHandler
    {
        /// <summary>
        /// Supplied by the subclass constructor and exposed to subclasses only through Logger.
        /// </summary>
        private readonly ILogger logger;

        protected BaseRequestHandler(ILogger logger)
        {
            this.logger = logger;
        }

        protected ILogger Logger => logger;
    }
}
