/*
 * A mutable holder for one email recipient: an address, a validity flag and a list of notification
 * strings. Nothing is checked here, and Notifications stays null until it is set.
 */
using System.Collections.Generic;

namespace DalmeLio.Core.Misc
{
    public class EmailRecipientEntry
    {
        private string _email;
        private bool _isValid;
        private List<string> _notifications;

        public EmailRecipientEntry()
        {
        }

        public string Email { get => _email; set => _email = value; }
        public bool IsValid { get => _isValid; set => _isValid = value; }
        public List<string> Notifications { get => _notifications; set => _notifications = value; }
    }
}
