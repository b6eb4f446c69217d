using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace RalroRel.HttpServer
{
    public class HttpServerResponse
    {
        private readonly HttpListenerResponse _response;
        private bool _started;
        private bool _contentLengthSet;

        internal HttpServerResponse(HttpListenerResponse response)
        {
            _response = response;
            Headers = new List<HttpHeader>();
        }

        /// <summary>
        /// Headers to send. They go out with the first write, so headers added afterwards are not
        /// sent. Content-Type and Content-Length set the matching response properties.
        /// </summary>
        public List<HttpHeader> Headers { get; }

        /// <summary>
        /// 200 unless set. Has to be set before the first write.
        /// </summary>
        public int StatusCode
        {
            get { return _response.StatusCode; }
            set
            {
                if (_started)
                {
                    throw new InvalidOperationException("The status code cannot be changed after the response has started.");
                }
                _response.StatusCode = value;
            }
        }

        /// <summary>
        /// True once the headers have gone out with a first write.
        /// </summary>
        internal bool HasStarted
        {
            get { return _started; }
        }

        /// <summary>
        /// Writes text as UTF-8. A content type without a charset gets "; charset=utf-8" added.
        /// </summary>
        public void WriteString(string text, string contentType)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            if (!_started)
            {
                if (string.IsNullOrEmpty(contentType))
                {
                    contentType = "text/plain";
                }
                if (contentType.IndexOf("charset", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    contentType += "; charset=utf-8";
                }
                _response.ContentType = contentType;
                if (!HasHeader("Content-Length"))
                {
                    _response.ContentLength64 = bytes.Length;
                    _contentLengthSet = true;
                }
            }
            WriteBytes(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Copies the stream from its current position to the response. For a seekable stream the
        /// Content-Length is taken from it unless a Content-Length header was added.
        /// </summary>
        public void Write(Stream stream)
        {
            if (!_started && stream.CanSeek && !HasHeader("Content-Length"))
            {
                _response.ContentLength64 = Math.Max(0, stream.Length - stream.Position);
                _contentLengthSet = true;
            }
            Start();
            stream.CopyTo(_response.OutputStream);
        }

        private void WriteBytes(byte[] buffer, int offset, int count)
        {
            Start();
            _response.OutputStream.Write(buffer, offset, count);
        }

        private bool HasHeader(string name)
        {
            foreach (var header in Headers)
            {
                if (string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the added headers onto the listener response. Runs once, before the first byte
        /// of the body.
        /// </summary>
        private void Start()
        {
            if (_started)
            {
                return;
            }
            _started = true;

            foreach (var header in Headers)
            {
                if (string.IsNullOrEmpty(header.Name))
                {
                    continue;
                }
                var value = header.Value ?? string.Empty;
                if (string.Equals(header.Name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    _response.ContentType = value;
                }
                else if (string.Equals(header.Name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    if (long.TryParse(value, out var length) && length >= 0)
                    {
                        _response.ContentLength64 = length;
                        _contentLengthSet = true;
                    }
                }
                else if (string.Equals(header.Name, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                {
                    _response.SendChunked = value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
                }
                else if (string.Equals(header.Name, "Connection", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(header.Name, "Keep-Alive", StringComparison.OrdinalIgnoreCase))
                {
                    if (value.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        _response.KeepAlive = false;
                    }
                }
                else if (string.Equals(header.Name, "Location", StringComparison.OrdinalIgnoreCase))
                {
                    _response.RedirectLocation = value;
                }
                else
                {
                    _response.AppendHeader(header.Name, value);
                }
            }
        }

        /// <summary>
        /// Sends the headers when nothing was written and closes the response.
        /// </summary>
        internal void Complete()
        {
            if (!_started)
            {
                Start();
                if (!_contentLengthSet)
                {
                    _response.ContentLength64 = 0;
                }
            }
            _response.Close();
        }

        internal void Abort()
        {
            _response.Abort();
        }
    }
}
