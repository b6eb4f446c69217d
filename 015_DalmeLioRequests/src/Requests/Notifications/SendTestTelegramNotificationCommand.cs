using MediatR;

namespace DalmeLio.Requests.Requests.Notifications
{
    /// <summary>
    /// Sends a test message to the connected Telegram chat.
    /// </summary>
    public class SendTestTelegramNotificationCommand : IRequest
    {
    }
}
