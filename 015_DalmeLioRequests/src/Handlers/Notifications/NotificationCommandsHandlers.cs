/*
 * Sends outgoing notifications over several channels. Mail goes through SendMail, which reads the
 * SMTP settings on every call. Telegram goes through SendTelegram, which posts to the bot's
 * sendMessage with a shared static HttpClient. Webhook and local-program commands expand {name}
 * placeholders from an argument dictionary through Fill. The job dispatch picks the rule for the
 * job's outcome and runs each enabled channel inside Channel. Popups, webhooks and scripts are
 * sent back through the mediator, and a failed channel is logged without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Models.Notifications;
using DalmeLio.Requests.Requests.Notifications;
using MediatR;
using Newtonsoft.Json;
using Serilog;

namespace DalmeLio.Requests.Handlers.Notifications
{
    /// <summary>
    /// Delivers the outgoing notifications: email over the SMTP server from the email settings,
    /// Telegram messages through the bot from the Telegram settings, webhooks, local programs, and
    /// the per-job notifications chosen by a job's <see cref="NotificationRuleSet"/>.
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class NotificationCommandsHandlers :
        BaseRequestHandler,
        IRequestHandler<SendTestEmailNotificationCommand, string>,
        IRequestHandler<SendTestTelegramNotificationCommand>,
        IRequestHandler<SendEmailCommand>,
        IRequestHandler<SendShareEmailCommand>,
        IRequestHandler<SendTelegramMessageCommand>,
        IRequestHandler<CallWebhookCommand>,
        IRequestHandler<LaunchLocalAppCommand>,
        IRequestHandler<DispatchJobNotificationCommand>
    {
        /// <summary>
        /// One client for the whole process, shared by webhooks and Telegram; the 30-second timeout
        /// applies to every request on top of the caller's cancellation token.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private static readonly char[] RecipientSeparators = { ',', ';', ' ', '\t', '\r', '\n' };

        private readonly ISettingsService _settingsService;
        private readonly IMediator _mediator;

        public NotificationCommandsHandlers(ISettingsService settingsService, IMediator mediator, ILogger logger) : base(logger)
        {
            _settingsService = settingsService;
            _mediator = mediator;
        }

        /// <summary>
        /// Sends a short test mail; the reply is the address it went to. A failure is thrown, for
        /// the settings page to show.
        /// </summary>
        public async Task<string> Handle(SendTestEmailNotificationCommand request, CancellationToken cancellationToken)
        {
            // A whitespace-only recipient trims to empty and is rejected below instead of reaching
            // MailAddress.
            var recipient = request.Recipient?.Trim();
            if (string.IsNullOrEmpty(recipient))
            {
                throw new ArgumentException("No recipient", nameof(request.Recipient));
            }

            var brand = ServiceEndpoints.BrandName;
            await SendMail(brand + " test email",
                "This is a test email from " + brand + ". Your email settings work.",
                new[] { recipient }, cancellationToken);
            return recipient;
        }

        public async Task<Unit> Handle(SendTestTelegramNotificationCommand request, CancellationToken cancellationToken)
        {
            var brand = ServiceEndpoints.BrandName;
            await SendTelegram("This is a test message from " + brand + ". Your Telegram settings work.", cancellationToken);
            return Unit.Value;
        }

        /// <summary>
        /// Recipients marked invalid, or without an address, are skipped; with none left nothing
        /// is sent.
        /// </summary>
        public async Task<Unit> Handle(SendEmailCommand request, CancellationToken cancellationToken)
        {
            var recipients = (request.Recipients ?? new List<EmailRecipientEntry>())
                .Where(c => c != null && c.IsValid && !string.IsNullOrWhiteSpace(c.Email))
                .Select(c => c.Email.Trim())
                .ToList();
            if (recipients.Count == 0)
            {
                // Logged and returned, not thrown, unlike the test mail, so a caller sees no error
                // when every recipient was filtered out.
                Logger?.Warning("Email {0} has no valid recipient", request.Subject);
                return Unit.Value;
            }

            await SendMail(request.Subject, request.Body, recipients, cancellationToken);
            return Unit.Value;
        }

        /// <summary>
        /// The mail lists every shared file with its size and link under the user's message.
        /// </summary>
        public async Task<Unit> Handle(SendShareEmailCommand request, CancellationToken cancellationToken)
        {
            var recipients = (request.Recipients ?? new List<string>())
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Select(c => c.Trim())
                .ToList();
            if (recipients.Count == 0)
            {
                return Unit.Value;
            }

            var files = request.Files ?? new List<SharedFileInfo>();
            var body = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(request.Message))
            {
                body.AppendLine(request.Message.Trim());
                body.AppendLine();
            }

            foreach (var file in files.Where(c => c != null))
            {
                // The size is shown only for files with a size text: "report.pdf (2 MB)" but a
                // folder just "Photos".
                var size = string.IsNullOrEmpty(file.Size) || file.IsDirectory ? string.Empty : " (" + file.Size + ")";
                body.AppendLine(file.Name + size);
                body.AppendLine(file.Url);
                body.AppendLine();
            }

            // A single non-null file gives "<brand>: report.pdf"; any other list gives its count,
            // e.g. "<brand>: 3 files".
            var subject = files.Count == 1 && files[0] != null
                ? ServiceEndpoints.BrandName + ": " + files[0].Name
                : ServiceEndpoints.BrandName + ": " + files.Count + " files";
            // TrimEnd removes the blank line appended after the last file.
            await SendMail(subject, body.ToString().TrimEnd(), recipients, cancellationToken);
            return Unit.Value;
        }

        public async Task<Unit> Handle(SendTelegramMessageCommand request, CancellationToken cancellationToken)
        {
            await SendTelegram(request.Message, cancellationToken);
            return Unit.Value;
        }

        /// <summary>
        /// Each {name} in the URL is replaced by the URL-encoded Args[name]. GET and DELETE carry
        /// nothing else; any other method sends Args as a JSON object. A non-success status is
        /// thrown.
        /// </summary>
        public async Task<Unit> Handle(CallWebhookCommand request, CancellationToken cancellationToken)
        {
            var entry = request.Entry ?? throw new ArgumentNullException(nameof(request.Entry));
            if (string.IsNullOrWhiteSpace(entry.Url))
            {
                throw new InvalidOperationException("The webhook has no URL");
            }

            var args = request.Args ?? new Dictionary<string, string>();
            var url = Fill(entry.Url, args, Uri.EscapeDataString);
            // An empty method means POST; the name is trimmed and upper-cased, so "get" becomes
            // GET.
            var method = new HttpMethod(string.IsNullOrWhiteSpace(entry.Method) ? "POST" : entry.Method.Trim().ToUpperInvariant());

            using (var message = new HttpRequestMessage(method, url))
            {
                // HEAD is also sent without a body; every other method gets the whole argument
                // dictionary as one flat JSON object, e.g. {"job":"Daily backup"}.
                if (method != HttpMethod.Get && method != HttpMethod.Delete && method != HttpMethod.Head)
                {
                    message.Content = new StringContent(JsonConvert.SerializeObject(args), Encoding.UTF8, "application/json");
                }

                using (var response = await Http.SendAsync(message, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                }
            }

            return Unit.Value;
        }

        /// <summary>
        /// Each {name} in the arguments is replaced by Args[name]; the program is started and not
        /// waited for.
        /// </summary>
        public Task<Unit> Handle(LaunchLocalAppCommand request, CancellationToken cancellationToken)
        {
            var entry = request.Entry ?? throw new ArgumentNullException(nameof(request.Entry));
            if (string.IsNullOrWhiteSpace(entry.Path))
            {
                throw new InvalidOperationException("The program has no path");
            }

            // Unlike the webhook URL, values are inserted as they are, with no encoding or
            // quoting.
            var arguments = Fill(entry.AdditionalArguments ?? string.Empty, request.Args ?? new Dictionary<string, string>(), c => c);
            // With UseShellExecute off, Path must name an executable rather than a document;
            // disposing the returned Process only releases its handle and does not stop the
            // program.
            using (Process.Start(new ProcessStartInfo(entry.Path, arguments) { UseShellExecute = false }))
            {
            }

            return Task.FromResult(Unit.Value);
        }

        /// <summary>
        /// Sends the job's title and body over every channel its rule for this outcome turns on.
        /// A channel that fails is logged and the others still go out.
        /// </summary>
        public async Task<Unit> Handle(DispatchJobNotificationCommand request, CancellationToken cancellationToken)
        {
            // A missing rule set, no rule for this outcome, or a rule with no channel on means
            // nothing is sent and no error is raised.
            var rule = request.Rules?.For(request.Outcome);
            if (rule == null || !rule.HasAnyChannel)
            {
                return Unit.Value;
            }

            var args = request.Args ?? new Dictionary<string, string>();
            // Title alone when there is no body, otherwise title, a blank line and the body; only
            // Telegram uses this joined text, as mail keeps title and body as subject and body.
            var text = string.IsNullOrEmpty(request.Body) ? request.Title : request.Title + "\n\n" + request.Body;

            if (rule.Popup)
            {
                await Channel("popup", () => _mediator.Send(new ShowToastNotificationCommand
                {
                    Type = ToNotificationType(request.Outcome),
                    Title = request.Title,
                    Message = request.Body
                }, cancellationToken));
            }

            if (rule.Telegram)
            {
                await Channel("telegram", () => SendTelegram(text, cancellationToken));
            }

            if (rule.Email)
            {
                // Recipients are split on the separators only; with none left the email channel is
                // skipped without a log entry.
                var recipients = (rule.EmailRecipients ?? string.Empty)
                    .Split(RecipientSeparators, StringSplitOptions.RemoveEmptyEntries)
                    .ToList();
                if (recipients.Count > 0)
                {
                    await Channel("email", () => SendMail(request.Title, request.Body, recipients, cancellationToken));
                }
            }

            if (rule.Webhook && !string.IsNullOrWhiteSpace(rule.WebhookUrl))
            {
                // Going through the mediator sends the same request CallWebhookCommand does, so
                // the URL placeholders are filled from the same args as the script below.
                await Channel("webhook", () => _mediator.Send(new CallWebhookCommand
                {
                    Entry = new WebhookEntry { Url = rule.WebhookUrl, Method = rule.WebhookMethod, IsValid = true },
                    Args = args
                }, cancellationToken));
            }

            if (rule.Script && !string.IsNullOrWhiteSpace(rule.ScriptPath))
            {
                await Channel("script", () => _mediator.Send(new LaunchLocalAppCommand
                {
                    Entry = new LocalAppEntry { Path = rule.ScriptPath, AdditionalArguments = rule.ScriptArguments },
                    Args = args
                }, cancellationToken));
            }

            return Unit.Value;
        }

        /// <summary>
        /// Catches every exception, a cancellation included, and logs it with the channel name, so
        /// the dispatch itself never throws from a channel.
        /// </summary>
        private async Task Channel(string name, Func<Task> send)
        {
            try
            {
                await send();
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "Job notification over {0}", name);
            }
        }

        /// <summary>
        /// Success maps to Success and CompletedWithErrors to Warning; any other outcome value
        /// falls to Error.
        /// </summary>
        private static NotificationType ToNotificationType(JobOutcome outcome)
        {
            switch (outcome)
            {
                case JobOutcome.Success:
                    return NotificationType.Success;
                case JobOutcome.CompletedWithErrors:
                    return NotificationType.Warning;
                default:
                    return NotificationType.Error;
            }
        }

        /// <summary>
        /// Sends one plain-text mail through the configured SMTP server; an unconfigured server or
        /// a refused mail is thrown.
        /// </summary>
        private async Task SendMail(string subject, string body, IEnumerable<string> recipients, CancellationToken cancellationToken)
        {
            // Read on every send, so edited email settings apply to the next mail.
            var settings = _settingsService.GetSettings<SettingsEmail>();
            if (settings == null || string.IsNullOrWhiteSpace(settings.Host))
            {
                throw new InvalidOperationException("No SMTP server is set up");
            }

            // Without a sender address the SMTP user name is used as the From address.
            var sender = string.IsNullOrWhiteSpace(settings.SenderEmail) ? settings.Username : settings.SenderEmail;
            if (string.IsNullOrWhiteSpace(sender))
            {
                throw new InvalidOperationException("No sender address is set up");
            }

            using (var message = new MailMessage())
            {
                message.From = new MailAddress(sender.Trim(), settings.SenderDisplayName);
                foreach (var recipient in recipients)
                {
                    // MailAddress throws on a malformed address, so one bad recipient fails the
                    // whole mail before anything is sent.
                    message.To.Add(new MailAddress(recipient));
                }

                message.Subject = subject ?? string.Empty;
                message.Body = body ?? string.Empty;
                message.IsBodyHtml = false;
                message.BodyEncoding = Encoding.UTF8;
                message.SubjectEncoding = Encoding.UTF8;

                using (var client = new SmtpClient(settings.Host.Trim(), settings.Port))
                {
                    client.EnableSsl = settings.EnableSsl;
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    // With no user name no credentials are set, and the server is contacted
                    // without logging in.
                    if (!string.IsNullOrEmpty(settings.Username))
                    {
                        client.UseDefaultCredentials = false;
                        client.Credentials = new NetworkCredential(settings.Username, settings.Password);
                    }

                    await client.SendMailAsync(message, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Sends a text message to the chat saved in the Telegram settings through the Bot API's
        /// sendMessage; an unconnected bot or a refused message is thrown.
        /// </summary>
        private async Task SendTelegram(string text, CancellationToken cancellationToken)
        {
            var settings = _settingsService.GetSettings<SettingsTelegram>();
            if (settings == null || string.IsNullOrWhiteSpace(settings.ApiKey) || string.IsNullOrWhiteSpace(settings.UserId))
            {
                throw new InvalidOperationException("Telegram is not connected");
            }

            // The bot key goes into the path, giving BaseUrl + "/bot<key>/sendMessage".
            var url = TelegramEndpoint.BaseUrl + "/bot" + settings.ApiKey.Trim() + "/sendMessage";
            // Sent as a form with only chat_id and text, so no parse mode is set.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["chat_id"] = settings.UserId.Trim(),
                ["text"] = text ?? string.Empty
            });

            using (var response = await Http.PostAsync(url, form, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Replaces each literal "{key}" with the encoded value, one key at a time in dictionary
        /// order. Matching is case-sensitive, and a placeholder with no argument stays as written.
        /// For example, "run {job} {state}" with job = "Backup" and state = "OK" gives "run Backup
        /// OK". Empty keys are skipped because they would match "{}".
        /// </summary>
        private static string Fill(string template, Dictionary<string, string> args, Func<string, string> encode)
        {
            var result = template;
            foreach (var pair in args)
            {
                if (string.IsNullOrEmpty(pair.Key))
                {
                    continue;
                }

                result = result.Replace("{" + pair.Key + "}", encode(pair.Value ?? string.Empty));
            }

            return result;
        }
    }
}
