/*
 * Shows a desktop popup when a toast notification arrives, following the user's popup settings for
 * sound and in-app display. HandleAsync reads the settings and calls ShowPopup, and it logs any
 * failure instead of throwing. ShowPopup gathers its inputs first, then builds the popup and its
 * button rows on the UI thread through GuiUtils.Invoke and returns a completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Applications.Margin;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Services;
using DalmeLio.Requests;
using NeatView.Controls;
using NeatView.Misc;
using Notifications.Wpf;
using MenuItem = System.Windows.Controls.MenuItem;

internal sealed class PopupNotificationHandler : IAsyncHandler
{
    private readonly ISettingsService settingsService;

    public PopupNotificationHandler(ISettingsService settingsService)
    {
        this.settingsService = settingsService;
    }

    public async Task HandleAsync(ToastNotification result)
    {
        try
        {
            var settings = settingsService.GetSettings<SettingsPopupNotifications>();

            await ShowPopup(result, settings.SoundForPopupNotificationsEnabled);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "FileUploadedPopupNotificationHandler");
        }
    }

    private Task ShowPopup(ToastNotification result, bool playSound)
    {
        // Settings are read again here for the in-app flag. Persistent notifications get a ten-day
        // expiry, and the others pass null as the expiry.
        var args = new
        {
            ntf = new NotificationManager(System.Windows.Application.Current.Dispatcher),
            showInApp = settingsService.GetSettings<SettingsPopupNotifications>().PopupNotificationsShowInApp,
            exp = result.IsPersistent() ? TimeSpan.FromDays(10) : (TimeSpan?)null,
            result,
            playSound
        };

        GuiUtils.Invoke(() =>
        {
            var content = new NotificationContent
            {
                Type = NotificationType.Success,
                Title = Loc.Get("BackupFileChanged"),
                Message = $"{args.result.FileEntry.Name} {Loc.GetForFormat("BackupUploadedFileChangedToAccount", args.result.Account.RemoteEmail)}"
            };
            // The tuple of notification id, file path and account id is passed to Show together
            // with the content. The returned popup t is what the button rows and the caption icon
            // attach to.
            var t = args.ntf.Show(content, null, args.exp,
                (args.result.Id, args.result.FileEntry.FullPathName, args.result.Account.OauthGuid),
                areaName: "Window1", playSound: args.playSound, showInApp: args.showInApp);

            var copyLinkMenu = new NotificationButton(
                Loc.Get("ContextMenuCopyLink"),
                () =>
                {
                });

            var openInBrowserMenu = new NotificationButton(
                Loc.Get("ContextMenuOpenLinkInBrowser"),
                () =>
                {
                });

            var openFileFolderMenu = new NotificationButton(
                Loc.Get("OpenFileFolder"),
                () =>
                {
                    // Opens the folder of the file named in the notification.
                    UploadMargin.OpenFileFolder(args.result);
                });

            // A persistent notification gets empty first and second rows, so only the open-folder
            // row holds a button. Otherwise the popup has three rows of one button each.
            var first = args.result.IsPersistent()
                ? new List<NotificationButton>()
                : new List<NotificationButton>
                {
                    openInBrowserMenu
                };
            var second = args.result.IsPersistent()
                ? new List<NotificationButton>()
                : new List<NotificationButton>
                {
                    copyLinkMenu
                };
            var forth = new List<NotificationButton>();
            forth.Add(openFileFolderMenu);

            var history = new List<IEnumerable<NotificationButton>>{ first, second, forth };
            // Rows are added in list order: browser link, copy link, then open folder.
            history.ForEach(g => t.AddLineOfMenuItems(g.ToArray()));

            // The close handler is wired only when the popup shows in the app and the caption icon
            // exists. The cast expects that icon to be a WPF MenuItem.
            if (args.showInApp && t.ErrorCaptionIcon != null)
            {
                (t.ErrorCaptionIcon as MenuItem).Click += (s, e) =>
                {
                    t.Close();
                };
            }
        }, true);

        return Task.CompletedTask;
    }
}
