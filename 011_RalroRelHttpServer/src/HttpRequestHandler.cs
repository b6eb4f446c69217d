/*
 * Wraps an IHttpRequestHandler by finding its public methods marked with HttpGetAttribute once at
 * construction and binding each to a delegate. Request paths are then matched to those delegates
 * by prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace RalroRel.HttpServer
{
    public class HttpRequestHandler
    {
        private readonly IHttpRequestHandler _handler;

        private readonly List<HttpGetHandlerInfo> _getHandlers;

        public HttpRequestHandler(IHttpRequestHandler handler)
        {
            _handler = handler;
            var methods = handler.GetType().GetMethods().Where(c => c.GetCustomAttributes(typeof(HttpGetAttribute), true).Any());
            _getHandlers = new List<HttpGetHandlerInfo>();
            foreach (var method in methods)
            {
                // CreateDelegate throws unless the method takes one HttpRequestArgs and returns
                // void.
                var del = Delegate.CreateDelegate(typeof(Action<HttpRequestArgs>), handler, method.Name);
                var info = new HttpGetHandlerInfo(((HttpGetAttribute)method.GetCustomAttributes(typeof(HttpGetAttribute), true).Single()).Path, (Action<HttpRequestArgs>)del);
                _getHandlers.Add(info);
            }
        }

        public string Id
        {
            get { return _handler.HttpRequestHandlerId; }
        }

        public HttpGetHandlerInfo GetHttpGetHandlerByPath(string path)
        {
            // The stored path is a prefix, so "/a" also matches "/ab/c". If two stored paths both
            // match, SingleOrDefault throws. If none matches, the result is null.
            return _getHandlers.SingleOrDefault(c => path.StartsWith(c.Path));
        }
    }
}
