using System.Windows;
using NeatView.ViewModels;

namespace NeatView.Misc
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Sets the main window's title again from its selected tab (after a tab's title changed).
        /// </summary>
        public static void UpdateWindowTitle(this Application application)
        {
            if (application == null)
                return;

            GuiUtils.Invoke(() => (application.MainWindow?.DataContext as TabbedWindowViewModel)?.UpdateTitle());
        }
    }
}
