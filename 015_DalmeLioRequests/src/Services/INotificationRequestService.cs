using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Core.Misc;

namespace DalmeLio.Requests.Services
{
    /// <summary>
    /// Sends messages out of the app: email, Telegram, webhooks, local apps, and the per-job
    /// notifications chosen by a <see cref="NotificationRuleSet"/>.
    /// </summary>
    public interface INotificationRequestService
    {
        Task<string> SendTestEmailNotification(string recipient);

        Task SendTestTelegramNotification();

        Task SendEmail(string subject, string body, List<EmailRecipientEntry> recipients);

        Task SendShareEmail(List<SharedFileInfo> files, string message, List<string> recipients);

        Task SendTelegramMessage(string message);

        Task CallWebhook(WebhookEntry entry, Dictionary<string, string> args);

        Task LaunchLocalApp(LocalAppEntry entry, Dictionary<string, string> args);

        Task DispatchJobNotification(NotificationRuleSet rules, JobOutcome outcome,
            string title, string body, Dictionary<string, string> args);
    }
}
