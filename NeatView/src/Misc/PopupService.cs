using System.Linq;
using System.Windows;
using NeatView.Controls;
using NeatView.Views;

namespace NeatView.Misc
{
    /// <summary>Finds the layer the chrome popups (transfers, notifications, settings) are shown on.</summary>
    public static class PopupService
    {
        /// <summary>The main window's popup layer, or null when there is none.</summary>
        public static PopupOverlay GetOverlay()
        {
            var app = Application.Current;
            if (app == null)
                return null;
            if (!app.Dispatcher.CheckAccess())
                return app.Dispatcher.Invoke(GetOverlay);

            var window = app.MainWindow ?? app.Windows.OfType<Window>().FirstOrDefault();
            if (window is TabbedWindow tabbed)
                return tabbed.PopupOverlay;
            return window.FindVisualChild<PopupOverlay>();
        }
    }
}
