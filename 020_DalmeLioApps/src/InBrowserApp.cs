/*
 * Base for apps shown inside the browser window. Opening puts a new View control into an overlay,
 * and closing empties it and gives focus back to the browser. Files are always hosted in the local
 * account.
 */
using DalmeLio.Browser.Misc;
using System;
using System.Windows.Controls;
using NeatView.Misc;
using DalmeLio.Core.Base;

namespace DalmeLio.Apps
{
    public abstract class InBrowserApp : AppBase
    {
        public abstract Type View { get; }

        public DalmeLio.Browser.Browser.BrowserViewModel Browser { get; set; }

        public UserControl Overlay { get; set; }

        public override string HostStorageName => AccountProviderNames.LocalAccount;

        protected override System.Threading.Tasks.Task OnOpen()
        {
            GuiUtils.Invoke(() =>
            {
                var overlay = GetOverlay();
                overlay.Focus();
                // The View type must have a public constructor that takes this app as its only
                // argument.
                var bw = (UserControl)Activator.CreateInstance(View, this);
                overlay.Content = bw;
            }, true);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void Close()
        {
            OnClose();
            GuiUtils.Invoke(() =>
            {
                var overlay = GetOverlay();
                overlay.Content = null;
                Browser.FocusV2();
            }, true);
        }

        /// <summary>
        /// An explicitly set Overlay takes precedence over the browser window's own app overlay.
        /// </summary>
        private UserControl GetOverlay()
        {
            if (Overlay != null)
                return Overlay;
            return Browser.Window.BrowserAppOverlay;
        }

        public override AccountBase GetHostStorage(AccountBase srcStorage)
        {
            return AccountsProvider.Instance.LocalAccount;
        }
    }
}
