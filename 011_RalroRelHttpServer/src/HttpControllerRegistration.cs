/*
 * Binds one handler object to its request routes and decides whether it can serve a request. Route
 * lists are built by reflection once per handler type and cached in a static dictionary that every
 * registration of that type shares. TryHandle tries the attribute routes in rank order first. It
 * falls back to the GET prefix lookup only for GET requests, and only when the type has
 * HttpGetAttribute methods. LogRequestError forwards to the handler only when it is an
 * IHttpController.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace RalroRel.HttpServer
{
    /// <summary>
    /// A handler object added to the server: the routes from its HttpMethodAttribute methods and,
    /// for handlers with HttpGetAttribute methods, the prefix router.
    /// </summary>
    internal class HttpControllerRegistration
    {
        /// <summary>
        /// GetOrAdd may run GetRoutes more than once under concurrent registration, but only one
        /// list is stored. A throw from GetRoutes caches nothing, so a malformed type fails again
        /// on each registration.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, List<HttpRoute>> RoutesByType = new ConcurrentDictionary<Type, List<HttpRoute>>();

        private readonly List<HttpRoute> _routes;
        private readonly HttpRequestHandler _getHandler;

        public HttpControllerRegistration(IHttpRequestHandler handler)
        {
            Handler = handler;
            Id = handler.HttpRequestHandlerId;
            _routes = RoutesByType.GetOrAdd(handler.GetType(), GetRoutes);

            // Checks public methods, including inherited and inherited-attribute ones. Without an
            // HttpGetAttribute method _getHandler stays null and the GET fallback is skipped.
            if (handler.GetType().GetMethods().Any(c => c.GetCustomAttributes(typeof(HttpGetAttribute), true).Any()))
            {
                _getHandler = new HttpRequestHandler(handler);
            }
        }

        public string Id { get; }

        public IHttpRequestHandler Handler { get; }

        /// <summary>
        /// Finds the handler for the request and runs it. Returns false when nothing matches.
        /// </summary>
        public bool TryHandle(HttpRequestArgs args, out Task handling)
        {
            // The first matching route wins, so rank order decides between overlapping patterns.
            // Only the winning route writes BoundVariables.
            foreach (var route in _routes)
            {
                if (route.TryMatch(args.Request))
                {
                    handling = route.Invoke(Handler, args);
                    return true;
                }
            }

            if (_getHandler != null && string.Equals(args.Request.Method, "GET", StringComparison.OrdinalIgnoreCase))
            {
                var info = _getHandler.GetHttpGetHandlerByPath(args.Request.Path);
                if (info != null)
                {
                    // The GET handler runs synchronously, and a throw becomes a faulted task. The
                    // caller then sees the same shape as a failing route method.
                    try
                    {
                        info.Handler(args);
                        handling = Task.CompletedTask;
                    }
                    catch (Exception ex)
                    {
                        handling = Task.FromException(ex);
                    }
                    return true;
                }
            }

            handling = null;
            return false;
        }

        public Task LogRequestError(Exception exception)
        {
            var controller = Handler as IHttpController;
            return controller == null ? Task.CompletedTask : controller.LogRequestError(exception);
        }

        private static List<HttpRoute> GetRoutes(Type type)
        {
            var routes = new List<HttpRoute>();
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var attributes = method.GetCustomAttributes(typeof(HttpMethodAttribute), true).Cast<HttpMethodAttribute>().ToList();
                if (attributes.Count == 0)
                {
                    continue;
                }

                var parameters = method.GetParameters();
                // The method must return Task or a subclass and take exactly one HttpRequestArgs.
                // Otherwise the ArgumentException surfaces from the constructor at registration
                // time.
                if (!typeof(Task).IsAssignableFrom(method.ReturnType) || parameters.Length != 1 || parameters[0].ParameterType != typeof(HttpRequestArgs))
                {
                    throw new ArgumentException("Method " + type.FullName + "." + method.Name + " must take one HttpRequestArgs and return a Task to be an HTTP handler.");
                }

                // AllowMultiple permits several attributes per method, giving one route each, so
                // one method can serve several method/path pairs.
                foreach (var attribute in attributes)
                {
                    routes.Add(new HttpRoute(attribute.Method, attribute.Path, method));
                }
            }

            // OrderBy is stable, so routes of equal rank keep their declaration order.
            return routes.OrderBy(r => r.Rank).ToList();
        }
    }
}
