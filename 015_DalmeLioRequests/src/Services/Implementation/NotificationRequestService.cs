/*
 * Sends notification work such as test messages, e-mails, share e-mails, Telegram messages,
 * webhook calls, local app launches and job notifications as MediatR commands, each method a
 * single expression returning the mediator task. The argument dictionaries and recipient lists are
 * placed on the commands as given, so any change a caller makes to them before the handler reads
 * them is visible to it.
 */
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Requests.Requests.Notifications;

using MediatR;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalmeLio.Requests.Services.Implementation
{
    public class NotificationRequestService : RequestServiceBase, INotificationRequestService
    {
        public NotificationRequestService(IMediator mediator) : base(mediator)
        {
        }

        /// <summary>
        /// The only member returning a value: a string produced by the test e-mail handler for the
        /// given recipient.
        /// </summary>
        public Task<string> SendTestEmailNotification(string recipient)
            => Mediator.Send(new SendTestEmailNotificationCommand { Recipient = recipient });

        public Task SendTestTelegramNotification()
            => Mediator.Send(new SendTestTelegramNotificationCommand());

        /// <summary>
        /// Subject, body and recipient entries are passed through as given; sending to the
        /// recipients is handled by the command's handler.
        /// </summary>
        public Task SendEmail(string subject, string body, List<EmailRecipientEntry> recipients)
            => Mediator.Send(new SendEmailCommand { Subject = subject, Body = body, Recipients = recipients });

        public Task SendShareEmail(List<SharedFileInfo> files, string message, List<string> recipients)
            => Mediator.Send(new SendShareEmailCommand { Files = files, Message = message, Recipients = recipients });

        public Task SendTelegramMessage(string message)
            => Mediator.Send(new SendTelegramMessageCommand { Message = message });

        /// <summary>
        /// The args dictionary goes with the entry so the handler has the values for this call.
        /// </summary>
        public Task CallWebhook(WebhookEntry entry, Dictionary<string, string> args)
            => Mediator.Send(new CallWebhookCommand { Entry = entry, Args = args });

        public Task LaunchLocalApp(LocalAppEntry entry, Dictionary<string, string> args)
            => Mediator.Send(new LaunchLocalAppCommand { Entry = entry, Args = args });

        /// <summary>
        /// Bundles the rule set, job outcome, title, body and arguments into one command; choosing
        /// which channels to use from the rules and outcome happens in its handler.
        /// </summary>
        public Task DispatchJobNotification(NotificationRuleSet rules, JobOutcome outcome,
            string title, string body, Dictionary<string, string> args)
            => Mediator.Send(new DispatchJobNotificationCommand
            {
                Rules = rules,
                Outcome = outcome,
                Title = title,
                Body = body,
                Args = args
            });
    }
}
