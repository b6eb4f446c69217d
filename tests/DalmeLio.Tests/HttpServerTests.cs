/*
 * Starts the embedded HTTP server on the loopback address with one controller and checks routing.
 * It covers the handler-id prefix, wildcard and bound-variable routes, the request body and a 404
 * for a route that matches nothing.
 */
using System;
using System.Threading.Tasks;
using RalroRel;
using RalroRel.HttpServer;
using Xunit;
using HttpServer = RalroRel.HttpServer.HttpServer;

namespace DalmeLio.Tests
{
    /// <summary>
    /// Registered under the id echo, so its routes are reached under /echo/.
    /// </summary>
    public class EchoController : IHttpController
    {
        public string HttpRequestHandlerId => "echo";

        [HttpMethod("GET", "/file/*")]
        public Task GetFile(HttpRequestArgs args)
        {
            // The echoed Request.Path leaves out the /echo prefix, as the GET assertion shows.
            args.Response.WriteString("file:" + args.Request.Path, "text/plain");
            return Task.CompletedTask;
        }

        [HttpMethod("POST", "/tool/{name}")]
        public Task Tool(HttpRequestArgs args)
        {
            // BoundVariables carries the {name} segment, and the body is appended exactly as it
            // was sent.
            args.Response.WriteString(args.Request.BoundVariables["name"] + "=" + args.Request.GetContentBody(), "text/plain");
            return Task.CompletedTask;
        }

        public Task LogRequestError(Exception exception) => Task.CompletedTask;
    }

    public class HttpServerTests
    {
        [Fact]
        public async Task ServerRoutesRequestsToTheRegisteredController()
        {
            HttpServer.AddHandler(new EchoController());
            HttpServer.Start();
            Assert.StartsWith("http://127.0.0.1:", HttpServer.Url);

            using (var get = new HttpClient(HttpServer.Url + "/echo/file/a/b.txt"))
            {
                await get.GetResponseAsync(true);
                Assert.Equal("file:/file/a/b.txt", get.ResponseText);
            }

            using (var post = new HttpClient(HttpServer.Url + "/echo/tool/list", HttpClient.MethodPost, "{\"x\":1}", "application/json"))
            {
                await post.GetResponseAsync(true);
                Assert.Equal("list={\"x\":1}", post.ResponseText);
            }

            // No route of the controller matches /nothing, so the client throws with code 404.
            using (var missing = new HttpClient(HttpServer.Url + "/echo/nothing"))
            {
                var error = await Assert.ThrowsAsync<HttpRequestExceptionEx>(() => missing.GetResponseAsync(true));
                Assert.Equal(404, error.Code);
            }
        }
    }
}
