/*
 * Holds one user notification's type, title, body text and time.
 */
using System;

namespace DalmeLio.Models.Notifications
{
    public class UserNotification
    {
        public NotificationType Type { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public DateTime Time { get; set; }
    }
}
