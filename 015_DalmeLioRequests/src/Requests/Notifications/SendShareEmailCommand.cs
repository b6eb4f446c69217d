using System.Collections.Generic;
using MediatR;
using DalmeLio.Core.Misc;

namespace DalmeLio.Requests.Requests.Notifications
{
    /// <summary>
    /// Emails links to the shared files, with the user's message, to every recipient.
    /// </summary>
    public class SendShareEmailCommand : IRequest
    {
        public List<SharedFileInfo> Files { get; set; }

        public string Message { get; set; }

        public List<string> Recipients { get; set; }
    }
}
