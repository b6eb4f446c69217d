using System.Collections.Generic;
using MediatR;
using DalmeLio.Core.Misc;

namespace DalmeLio.Requests.Requests.Notifications
{
    /// <summary>
    /// Sends one email with the saved SMTP settings to every recipient.
    /// </summary>
    public class SendEmailCommand : IRequest
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<EmailRecipientEntry> Recipients { get; set; }
    }
}
