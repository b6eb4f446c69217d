/*
 * Serves two GET routes on the local HTTP server under the handler id "default". /showwindow asks
 * the UI thread to broadcast a "ShowWindow" notification through the MVVM Light messenger, then
 * replies with fixed plain text. /ping only sends the same reply. Request errors are accepted and
 * ignored.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using NeatView.Misc;
using RalroRel.HttpServer;

public sealed class WindowHttpController : IHttpController
{
    public WindowHttpController()
    {
    }

    public string HttpRequestHandlerId => "default";

    public Task LogRequestError(System.Exception ex)
    {
        return Task.CompletedTask;
    }

    [HttpMethod("GET", "/showwindow")]
    public async Task ShowWindow(HttpRequestArgs context)
    {
        // The message is sent through GuiUtils.Invoke, so receivers handle it on the UI thread.
        // The reply is written after this call.
        GuiUtils.Invoke(() =>
        {
            Messenger.Default.Send(new NotificationMessage("ShowWindow"));
        }, true);
        
        context.Response.WriteString("Object sent successfully", FileConsts.MIMETypeText);
        await Task.CompletedTask;
    }

    [HttpMethod("GET", "/ping")]
    public async Task Ping(HttpRequestArgs context)
    {
        context.Response.WriteString("Object sent successfully", FileConsts.MIMETypeText);
        await Task.CompletedTask;
    }
    

}
