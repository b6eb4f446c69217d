using System;
using MediatR;

namespace DalmeLio.Requests.Notifications.Misc
{
    /// <summary>
    /// Asks the main window to open the settings on a page, given by its view-model type (Page) or
    /// by its key (PageKey).
    /// </summary>
    public class ShowSettingsPageNotification : INotification
    {
        public Type Page { get; set; }

        public string PageKey { get; set; }
    }
}
