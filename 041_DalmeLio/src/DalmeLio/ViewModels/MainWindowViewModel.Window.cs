using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Requests.Notifications;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.ViewModels.Browser;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;
using ContainerExtensions = DalmeLio.Core.Misc.ContainerExtensions;

namespace DalmeLio.ViewModels
{
    /// <summary>
    /// The window handling of the main window: ending the program, the tray, the hand-over from a
    /// second instance, and finding the tab that already shows a folder.
    /// </summary>
    public partial class MainWindowViewModel
    {
        /// <summary>
        /// A browser tab: the browser and the tab item that shows it.
        /// </summary>
        private sealed class BrowserTab
        {
            private readonly ChromeTabItem m_tab;

            public BrowserTab(CloudBrowserViewModel browser, ChromeTabItem tab)
            {
                Browser = browser;
                m_tab = tab;
            }

            public CloudBrowserViewModel Browser { get; }

            public ChromeTabItem Second()
            {
                return m_tab;
            }
        }

        /// <summary>
        /// The main menu's exit entry: the program ends (after the warnings about active transfers
        /// and scheduled backups), also when closing would otherwise only hide it to the tray.
        /// </summary>
        private async void ShutdownAction()
        {
            if (await ShouldCancelClosingAsync())
            {
                return;
            }

            OnMainWindowClosed();
        }

        /// <summary>
        /// The Close entries of the menu and the tray: closes the main window as its close button
        /// does (warnings first; to the tray instead when that is set).
        /// </summary>
        private void Close()
        {
            Window?.Close();
        }

        /// <summary>
        /// Minimising with "minimize to tray" set hides the window; the tray icon brings it back.
        /// </summary>
        private void OnWindowStateChanged(Window window)
        {
            if (window.WindowState == WindowState.Minimized && m_settings.MinimizeToTray == true)
            {
                HideWindow();
            }
        }

        /// <summary>
        /// The initialization dialog is done: its overlay layer is removed from the window.
        /// </summary>
        private void OnInitializationDialogClosed(SubDialogOverlay subDialogOverlay)
        {
            GuiUtils.Invoke(() => subDialogOverlay?.Dispose(), true);
        }

        /// <summary>
        /// Another instance was started without arguments: it hands over to this one, which comes
        /// to the front.
        /// </summary>
        private void OnFullUiStartupMessage(TabbedWindowViewModel currentDataContext)
        {
            (currentDataContext ?? this).ShowWindow();
        }

        private void ShowInvalidLicenseDialog(InvalidLicenseNotification notification)
        {
            var dialog = DialogsUtil.AsTitleDialog(ContainerExtensions.BuildUp(new InvalidLicenseDialogViewModel(notification)), false);
            GetSubDialogOverlay().ShowDialog(dialog, false, null, true, false, default(Thickness));
        }

        /// <summary>
        /// Opens a folder: the tab that already shows it is selected, otherwise a browser tab is
        /// opened on it (in the background when asked). The items to select are handed to the
        /// browser.
        /// </summary>
        private void OpenFolder(RaiseFolderOpenNotification notification)
        {
            var folder = BrowserItem.Create(notification.Folder);
            if (folder == null)
            {
                return;
            }

            var openTab = TabControl.Items
                .OfType<ChromeTabItem>()
                .Where(ChromeTabFilter)
                .Select(ChromeTabSelector)
                .FirstOrDefault(pair => ShowsBrowserItem(pair, folder));

            CloudBrowserViewModel browser;
            if (openTab != null)
            {
                browser = openTab.Browser;
                if (!notification.OpenInBackground)
                {
                    TabControl.SelectedItem = openTab.Second();
                }
            }
            else
            {
                browser = ContainerExtensions.BuildUp(new CloudBrowserViewModel(folder, null));
                TabControl.TabsControlManager.Open(browser, null, !notification.OpenInBackground);
            }

            if (notification.ItemsToSelect != null && notification.ItemsToSelect.Count > 0)
            {
                browser.ItemsToAutoSelect = notification.ItemsToSelect;
            }
        }

        private static bool ChromeTabFilter(ChromeTabItem tab)
        {
            return tab.Dialog is CloudBrowserViewModel;
        }

        private static BrowserTab ChromeTabSelector(ChromeTabItem tab)
        {
            return new BrowserTab((CloudBrowserViewModel)tab.Dialog, tab);
        }

        /// <summary>
        /// True when the tab's browser shows that folder: the same path in the same account.
        /// </summary>
        private static bool ShowsBrowserItem(BrowserTab tab, BrowserItemViewModel folder)
        {
            var current = tab.Browser.Content?.CurrentFolder;
            return current != null
                   && current.FullName == folder.FullName
                   && current.Account?.ID == folder.Account?.ID;
        }
    }
}
