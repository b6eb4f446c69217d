/*
 * Holds one toast notification's title, message, type, persistence flag, identifier and body.
 * Create is the way to fill them, because every setter except SetBody is private. When no body is
 * supplied and defaults are requested, Create picks an image file name that matches the
 * notification type.
 */
using System;
using Notifications.Wpf;

internal sealed class ToastNotification
{
    private string title;
    private string message;
    private NotificationType type;
    private bool isPersistent;
    private string identifier;
    private string body;

    public ToastNotification()
    {
    }

    public string Title
    {
        get => this.title;
        private set => this.title = value;
    }

    public string GetMessage()
    {
        return this.message;
    }

    private void SetMessage(string value)
    {
        this.message = value;
    }

    public NotificationType Type
    {
        get => this.type;
        private set => this.type = value;
    }

    public bool IsPersistent()
    {
        return this.isPersistent;
    }

    private void SetPersistent(bool value)
    {
        this.isPersistent = value;
    }

    public string GetIdentifier()
    {
        return this.identifier;
    }

    private void SetIdentifier(string value)
    {
        this.identifier = value;
    }

    public string GetBody()
    {
        return this.body;
    }

    /// <summary>
    /// SetBody is the only public setter, so the body can be replaced after Create.
    /// </summary>
    public void SetBody(string value)
    {
        this.body = value;
    }

    public static ToastNotification Create(string title, string message, NotificationType type, string body, bool isPersistent, string identifier, bool useDefaultBody)
    {
        // A default is chosen only when body is null or empty and useDefaultBody is true. For
        // example, Warning with no body gives notification_warning.png, while a supplied body is
        // kept as given.
        if (string.IsNullOrEmpty(body) && (useDefaultBody))
        {
            switch (type)
            {
                case NotificationType.Information:
                    body = "notification_information.png";
                    break;
                case NotificationType.Success:
                    body = "notification_success.png";
                    break;
                case NotificationType.Warning:
                    body = "notification_warning.png";
                    break;
                case NotificationType.Error:
                    body = "notification_error.png";
                    break;
                default:
                    // An unlisted type throws only on this default path; when a body is supplied
                    // or useDefaultBody is false, any type is accepted.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        // Title is set in the initializer, which can reach the private setter because Create is
        // inside the class.
        var notification = new ToastNotification
        {
            Title = title,
        };
        notification.SetMessage(message);
        notification.Type = type;
        notification.SetPersistent(isPersistent);
        notification.SetIdentifier(identifier);
        notification.SetBody(body);
        return notification;
    }
}
