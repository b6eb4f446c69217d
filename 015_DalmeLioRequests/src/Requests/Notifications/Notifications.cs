/*
 * MediatR commands with no result for notification work: one calls a configured webhook with
 * string arguments, the other hands a rule set, job outcome, title, body and arguments to a
 * handler for dispatch.
 */
using System.Collections.Generic;

using DalmeLio.Core.Misc;

using MediatR;

namespace DalmeLio.Requests.Requests.Notifications
{
    public class CallWebhookCommand : IRequest
    {
        public WebhookEntry Entry { get; set; }
        public Dictionary<string, string> Args { get; set; }
    }

    public class DispatchJobNotificationCommand : IRequest
    {
        public NotificationRuleSet Rules { get; set; }
        public JobOutcome Outcome { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public Dictionary<string, string> Args { get; set; }
    }
}
