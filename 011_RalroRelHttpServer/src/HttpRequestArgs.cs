namespace RalroRel.HttpServer
{
    /// <summary>
    /// The request being served and the response to fill, handed to every handler method.
    /// </summary>
    public class HttpRequestArgs
    {
        internal HttpRequestArgs(HttpServerRequest request, HttpServerResponse response)
        {
            Request = request;
            Response = response;
        }

        public HttpServerRequest Request { get; }

        public HttpServerResponse Response { get; }
    }
}
