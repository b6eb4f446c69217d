using MediatR;

namespace DalmeLio.Requests.Requests.Notifications
{
    /// <summary>
    /// Sends a text message to the connected Telegram chat.
    /// </summary>
    public class SendTelegramMessageCommand : IRequest
    {
        public string Message { get; set; }
    }
}
