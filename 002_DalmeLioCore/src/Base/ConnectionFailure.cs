/*
 * Holds the result of classifying a connection error: a kind, a user-facing message and the
 * originating exception, all set once in the constructor and exposed read-only.
 */
using System;
using System.Net.Http;
using System.Security.Authentication;
using RalroRel;

namespace DalmeLio.Core.Base
{
    public class ConnectionFailure
    {
        private readonly ConnectionFailureKind _kind;
        private readonly string _message;
        private readonly Exception _exception;

        public ConnectionFailure(ConnectionFailureKind kind, string message, Exception exception)
        {
            _kind = kind;
            _message = message;
            _exception = exception;
        }

        public ConnectionFailureKind Kind { get { return _kind; } }
        public string Message { get { return _message; } }
        public Exception Exception { get { return _exception; } }

        /// <summary>
        /// True only for AppFault; UserFix and ServerSide failures return false.
        /// </summary>
        public bool IsReportable
        {
            get { return Kind == ConnectionFailureKind.AppFault; }
        }
    }
}
