/*
 * Builds a user notification from a type, title and content, stamped with the local clock via
 * DateTime.Now rather than UTC, wraps it in a NotificationAdded message and pushes it through the
 * trigger service. The returned task is the push itself, so any failure there reaches the caller
 * who awaits it.
 */
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models.Notifications;

using System;
using System.Threading.Tasks;

namespace DalmeLio.Requests.Extensions
{
    /// <summary>
    /// Extension methods on ITriggerService, so any holder of the trigger service can raise a bell
    /// notification without building the message types itself.
    /// </summary>
    public static class TriggerNotificationExtensions
    {
        public static Task SendBellNotification(this ITriggerService triggerService, NotificationType type, string title, string content)
        {
            var notification = new UserNotification
            {
                Type = type,
                Title = title,
                Content = content,
                Time = DateTime.Now
            };

            var notifications = new Notifications.Notifications.NotificationAdded { Notification = notification };

            // Not awaited here, so the caller decides whether to wait for delivery.
            return triggerService.Push(notifications);
        }
    }
}
