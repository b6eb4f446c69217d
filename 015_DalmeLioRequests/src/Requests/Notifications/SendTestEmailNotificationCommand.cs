using MediatR;

namespace DalmeLio.Requests.Requests.Notifications
{
    /// <summary>
    /// Sends a test email with the saved SMTP settings to Recipient; the reply is the address it
    /// went to. A failure is thrown.
    /// </summary>
    public class SendTestEmailNotificationCommand : IRequest<string>
    {
        public string Recipient { get; set; }
    }
}
