/*
 * Holds the notification settings for one kind of event: which channels are switched on (popup,
 * Telegram, email, webhook, script) and the values those channels need, such as email recipients,
 * webhook URL and method, and script path and arguments. The flags and their settings are stored
 * separately. A channel can be enabled while its settings are empty, or disabled while its
 * settings are kept. HasAnyChannel sums up the five flags, and Clone returns a separate instance
 * with the same values.
 */
namespace DalmeLio.Core.Misc
{
    public class NotificationEventRule
    {
        private bool _popup;
        private bool _telegram;
        private bool _email;
        private string _emailRecipients;
        private bool _webhook;
        private string _webhookUrl;
        private string _webhookMethod;
        private bool _script;
        private string _scriptPath;
        private string _scriptArguments;

        public NotificationEventRule()
        {
        }

        public bool Popup
        {
            get => _popup;
            set => _popup = value;
        }

        public bool Telegram
        {
            get => _telegram;
            set => _telegram = value;
        }

        public bool Email
        {
            get => _email;
            set => _email = value;
        }

        public string EmailRecipients
        {
            get => _emailRecipients;
            set => _emailRecipients = value;
        }

        public bool Webhook
        {
            get => _webhook;
            set => _webhook = value;
        }

        public string WebhookUrl
        {
            get => _webhookUrl;
            set => _webhookUrl = value;
        }

        public string WebhookMethod
        {
            get => _webhookMethod;
            set => _webhookMethod = value;
        }

        public bool Script
        {
            get => _script;
            set => _script = value;
        }

        public string ScriptPath
        {
            get => _scriptPath;
            set => _scriptPath = value;
        }

        public string ScriptArguments
        {
            get => _scriptArguments;
            set => _scriptArguments = value;
        }

        /// <summary>
        /// True when at least one of the five channel flags is set. The string settings play no
        /// part, so a rule with only WebhookUrl filled in still reports false.
        /// </summary>
        public bool HasAnyChannel => Popup || Telegram || Email || Webhook || Script;

        /// <summary>
        /// Copies all ten values into a new instance. They are all bools or strings, so setting
        /// properties on the copy afterwards leaves this rule unchanged.
        /// </summary>
        public NotificationEventRule Clone()
        {
            return new NotificationEventRule
            {
                Popup = Popup,
                Telegram = Telegram,
                Email = Email,
                EmailRecipients = EmailRecipients,
                Webhook = Webhook,
                WebhookUrl = WebhookUrl,
                WebhookMethod = WebhookMethod,
                Script = Script,
                ScriptPath = ScriptPath,
                ScriptArguments = ScriptArguments
            };
        }
    }
}
