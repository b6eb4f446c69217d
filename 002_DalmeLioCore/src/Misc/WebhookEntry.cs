/*
 * Settable description of a webhook: its URL, its HTTP method, a validity flag, and a list of
 * notification names.
 */
using System.Collections.Generic;

namespace DalmeLio.Core.Misc
{
    public class WebhookEntry
    {
        private string _method;
        private string _url;
        private bool _isValid;
        private List<string> _notifications;

        public WebhookEntry()
        {
            
        }

        public string Url
        {
            get => _url;
            set => _url = value;
        }

        public string Method
        {
            // A null method becomes POST on first read and is stored, so reading Method never
            // returns null. Setting it to null restores POST on the next read.
            get => _method ?? (_method = "POST");
            set => _method = value;
        }

        public bool IsValid
        {
            get => _isValid;
            set => _isValid = value;
        }

        public List<string> Notifications
        {
            get => _notifications;
            set => _notifications = value;
        }
    }
}
