/*
 * Maps an exception to a ConnectionFailure by walking its InnerException chain from the outermost
 * exception inward and returning the first link that a rule recognises. Each link is tested
 * against UI exceptions, socket errors, authentication, permission and timeout types, HTTP status
 * codes, native or HResult codes, and finally a list of type names. A recognised link yields a
 * UserFix or ServerSide failure with a localized message that carries the outermost exception. If
 * no link matches, the result is an AppFault with the outer exception's own message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using RalroRel;
using DalmeLio.Core.Localization;

namespace DalmeLio.Core.Base
{
    public static class ConnectionFailureClassifier
    {
        /// <summary>
        /// Captures the digits after "ErrorCode:"; for example, "ErrorCode: 404" gives group 1 =
        /// "404".
        /// </summary>
        private static readonly Regex ArgumentExceptionCodeRegex = new Regex(@"ErrorCode:\s*(\d+)", RegexOptions.Compiled);

        public static ConnectionFailure Classify(Exception exception)
        {
            // A null exception still yields an AppFault with no message or exception, so this
            // method never returns null.
            if (exception == null)
            {
                return new ConnectionFailure(ConnectionFailureKind.AppFault, null, null);
            }

            // Unwrap yields the exception itself first, so an outer wrapper that matches a rule
            // wins over a more specific inner cause.
            foreach (var inner in Unwrap(exception))
            {
                var classification = Classify(inner, exception);
                if (classification != null)
                {
                    return classification;
                }
            }

            // Reached when no link matched; AppFault is the only kind IsReportable treats as
            // reportable.
            return new ConnectionFailure(ConnectionFailureKind.AppFault, exception.Message, exception);
        }

        /// <summary>
        /// root is the link under test; topException is the exception given to the public Classify,
        /// and every failure built here carries it. Returns null when no rule matches, so the
        /// caller moves on to the next inner exception.
        /// </summary>
        private static ConnectionFailure Classify(Exception root, Exception topException)
        {
            if (root is UiException)
            {
                // The UiException message is used as the text itself; Localize translates only
                // keys that start with "ConnectFailure.".
                return UserFix(root.Message, topException);
            }

            if (root is System.Net.Sockets.SocketException socketException)
            {
                return Classify(socketException, topException);
            }
            if (root is AuthenticationException)
            {
                return ServerSide("ConnectFailure.AuthenticationError", topException);
            }
            if (root is UnauthorizedAccessException)
            {
                return UserFix("ConnectFailure.NoPermission", topException);
            }
            if (root is TimeoutException)
            {
                return ServerSide("ConnectFailure.ServerTimedOut", topException);
            }
            // A Code of zero or less skips status mapping and falls through to ClassifyByTypeName.
            if (root is HttpRequestExceptionEx httpRequestExceptionEx)
            {
                if (httpRequestExceptionEx.Code > 0)
                {
                    return ClassifyHttpStatus(httpRequestExceptionEx.Code, topException);
                }
            }
            else if (root is HttpRequestException httpRequestException)
            {
                // With no typed status, the code is read from message text; for example,
                // "ErrorCode: 503" maps to ServerSideOutage.
                if (TryParseArgumentExceptionCode(httpRequestException.Message, out var httpCode))
                {
                    return ClassifyHttpStatus(httpCode, topException);
                }
            }
            else if (root is Win32Exception win32Exception)
            {
                // Native codes that are not listed return null and fall through to the type-name
                // check.
                var classification = Classify(win32Exception.NativeErrorCode, topException);
                if (classification != null)
                {
                    return classification;
                }
            }
            else if (root is System.IO.IOException ioException && IsSocketHResult(ioException.HResult))
            {
                // Only the low 16 bits are used: HResult 0x80070079 passes the check and gives
                // 0x79 = 121, which maps to ServerTimedOut.
                var classification = Classify(ioException.HResult & 0xFFFF, topException);
                if (classification != null)
                {
                    return classification;
                }
            }

            return ClassifyByTypeName(root, topException);
        }

        private static bool TryParseArgumentExceptionCode(string message, out int code)
        {
            // code stays 0 whenever the method returns false, including for a null message.
            code = 0;
            var match = message == null ? null : ArgumentExceptionCodeRegex.Match(message);
            return match != null && match.Success && int.TryParse(match.Groups[1].Value, out code);
        }

        private static bool IsSocketHResult(int hresult)
        {
            // True when the upper 16 bits equal 0x8007. unchecked is needed because both literals
            // exceed int.MaxValue.
            return (hresult & unchecked((int)0xFFFF0000)) == unchecked((int)0x80070000);
        }

        /// <summary>
        /// Shared by the Win32 and IOException paths; any code not listed returns null so the
        /// caller keeps looking.
        /// </summary>
        private static ConnectionFailure Classify(int code, Exception exception)
        {
            switch (code)
            {
                case 53:
                case 64:
                case 1231:
                case 1232:
                    return ServerSide("ConnectFailure.NetworkError", exception);
                case 67:
                    return UserFix("ConnectFailure.ServiceUnavailable", exception);
                case 86:
                case 1272:
                case 1326:
                    return UserFix("ConnectFailure.LoginFailed", exception);
                case 121:
                    return ServerSide("ConnectFailure.ServerTimedOut", exception);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Matches on the simple type name only, regardless of namespace; unknown names return
        /// null.
        /// </summary>
        private static ConnectionFailure ClassifyByTypeName(Exception exception, Exception topException)
        {
            var typeName = exception.GetType().Name;
            switch (typeName)
            {
                case "HttpReadStreamException":
                    return UserFix("ConnectFailure.LoginFailed", topException);
                case "HttpWriteOrReadStreamException":
                    return UserFix("ConnectFailure.NoPermission", topException);
                case "TimeoutException":
                    return ServerSide("ConnectFailure.ServerTimedOut", topException);
                case "WebException":
                    return ServerSide("ConnectFailure.NetworkError", topException);
                case "ConnectionException":
                    return UserFix("ConnectFailure.ServerProtocolError", topException);
                case "HttpWriteStreamException":
                    return UserFix("ConnectFailure.LoginFailed", topException);
                case "HttpWriteOrReadStreamIOException":
                    return ServerSide("ConnectFailure.AuthenticationError", topException);
                case "ResponseSerializerException":
                    return ServerSide("ConnectFailure.AuthenticationError", topException);
                case "ResponseMessageException":
                    return UserFix("ConnectFailure.ConfigurationError", topException);
                default:
                    return null;
            }
        }

        private static ConnectionFailure Classify(System.Net.Sockets.SocketException exception, Exception topException)
        {
            // Never returns null: a socket error not named here still becomes a ServerSide
            // NetworkError, so the chain walk stops at any SocketException.
            switch (exception.SocketErrorCode)
            {
                case System.Net.Sockets.SocketError.HostNotFound:
                case System.Net.Sockets.SocketError.NoData:
                    return UserFix("ConnectFailure.InvalidHost", topException);
                case System.Net.Sockets.SocketError.TimedOut:
                    return ServerSide("ConnectFailure.ServerTimedOut", topException);
                case System.Net.Sockets.SocketError.NetworkDown:
                case System.Net.Sockets.SocketError.NetworkUnreachable:
                case System.Net.Sockets.SocketError.ConnectionRefused:
                case System.Net.Sockets.SocketError.HostUnreachable:
                    return ServerSide("ConnectFailure.NetworkError", topException);
                default:
                    return ServerSide("ConnectFailure.NetworkError", topException);
            }
        }

        /// <summary>
        /// A code other than 401 to 404 and 429, and outside 500 to 599, returns null, and the
        /// caller falls back to the type-name check.
        /// </summary>
        private static ConnectionFailure ClassifyHttpStatus(int code, Exception exception)
        {
            switch (code)
            {
                case 401:
                    return UserFix("ConnectFailure.LoginFailed", exception);
                case 403:
                    return UserFix("ConnectFailure.NoPermission", exception);
                case 402:
                    return UserFix("ConnectFailure.ConfigurationError", exception);
                case 404:
                    return UserFix("ConnectFailure.ServiceUnavailable", exception);
                case 429:
                    return ServerSide("ConnectFailure.RateLimited", exception);
                default:
                    // For example, 502 gives ServerSideOutage while 302 returns null.
                    if (code >= 500 && code <= 599)
                    {
                        return ServerSide("ConnectFailure.ServerSideOutage", exception);
                    }
                    return null;
            }
        }

        private static ConnectionFailure UserFix(string key, Exception exception)
        {
            return new ConnectionFailure(ConnectionFailureKind.UserFix, Localize(key), exception);
        }

        private static ConnectionFailure ServerSide(string key, Exception exception)
        {
            return new ConnectionFailure(ConnectionFailureKind.ServerSide, Localize(key), exception);
        }

        /// <summary>
        /// Null, empty and unprefixed text pass through unchanged; only "ConnectFailure."-prefixed
        /// keys go to Loc.Get.
        /// </summary>
        private static string Localize(string text)
        {
            if (string.IsNullOrEmpty(text) || !text.StartsWith("ConnectFailure."))
            {
                return text;
            }

            return Loc.Get(text);
        }

        /// <summary>
        /// Lazily yields the exception and then each InnerException in turn until one is null.
        /// </summary>
        internal static IEnumerable<Exception> Unwrap(Exception exception)
        {
            var current = exception;
            while (current != null)
            {
                yield return current;
                current = current.InnerException;
            }
        }
    }
}
