/*
 * An HTTP controller with two GET routes. /showwindow runs ShowWindow through GuiUtils.Invoke and
 * then writes a fixed response, while /ping writes only that same response. Request errors are
 * discarded, and both handlers complete synchronously.
 */
using System;
using System.Threading.Tasks;

using NeatView.Misc;
using RalroRel.HttpServer;

public sealed partial class WindowController : IHttpController
{
    public String HttpRequestHandlerId
    {
        get { return StringTable.Lookup(-1905535921); }
    }

    public Task LogRequestError(Exception exception)
    {
        return Task.CompletedTask;
    }

    [HttpMethod("GET", "/showwindow")]
    public async Task ShowWindowAsync(HttpRequestArgs request)
    {
        GuiUtils.Invoke(new Action(ShowWindow), true);
        request.Response.WriteString(StringTable.Lookup(-1905532396), StringTable.Lookup(-1905535812));
        await Task.CompletedTask;
    }

    [HttpMethod("GET", "/ping")]
    public async Task PingAsync(HttpRequestArgs request)
    {
        request.Response.WriteString(StringTable.Lookup(-1905532396), StringTable.Lookup(-1905535812));
        await Task.CompletedTask;
    }
}
