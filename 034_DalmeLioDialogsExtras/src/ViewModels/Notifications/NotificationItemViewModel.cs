/*
 * Read-only wrapper exposing a UserNotification's title, type, content and timestamp for binding,
 * with Time as the short time form under the current culture.
 */
using DalmeLio.Models.Notifications;
using GalaSoft.MvvmLight;
using System;

namespace DalmeLio.Dialogs.Extras.ViewModels.Notifications
{
    public class NotificationItemViewModel : ViewModelBase
    {
        private readonly UserNotification _userNotification;

        public NotificationItemViewModel(UserNotification model)
        {
            _userNotification = model;
        }

        public string Title => _userNotification.Title;
        public NotificationType Type => _userNotification.Type;
        public string Content => _userNotification.Content;
        public DateTime DateTime => _userNotification.Time;
        public string Time => DateTime.ToShortTimeString();
    }
}
