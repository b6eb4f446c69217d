using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.ViewModels.Browser;
using NeatView.Misc;
using NeatView.ViewModels;

internal static partial class FileOperations
{
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// Fails with the same error as the app tools when the program has no main window with tabs yet.
    /// </summary>
    internal static void EnsureInitialized()
    {
        EnsureMainWindowShown();
        ChromeTabControlOrThrow();
    }

    /// <summary>
    /// Brings the main window back from the tray or the task bar (TabbedWindowViewModel.ShowWindow).
    /// </summary>
    private static void EnsureMainWindowShown()
    {
        GuiUtils.Invoke(() => (GetApplication()?.MainWindow?.DataContext as TabbedWindowViewModel)?.ShowWindow(), true);
    }

    /// <summary>
    /// Makes the main window the foreground window of the desktop, also when another program has the focus.
    /// </summary>
    internal static void SwitchToForegroundWindow()
    {
        GuiUtils.Invoke(() =>
        {
            Window window = GetApplication()?.MainWindow;
            if (window == null)
                return;

            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle != IntPtr.Zero)
                SetForegroundWindow(handle);
        }, true);
    }

    /// <summary>
    /// Reloads every open browser tab that shows the folder, so an item the tools created, renamed or removed
    /// appears there.
    /// </summary>
    private static Task RefreshFolderAsync(AccountBase account, string folderPath)
    {
        GuiUtils.Invoke(() =>
        {
            foreach (CloudBrowserViewModel browser in GetCloudBrowsers())
            {
                BrowserItemViewModel folder = browser.Content?.CurrentFolder;
                if (folder?.Account != null
                    && folder.Account.ID == account.ID
                    && string.Equals(folder.Model?.FullName, folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    browser.Navigation.Refresh();
                }
            }
        }, true);

        return Task.CompletedTask;
    }

    private static void ChromeTabControlOrThrow()
    {
        if (GetTabControl() == null)
            throw new CodedException(StringTable.Lookup(-1905535305), StringTable.Lookup(-1905535417));
    }
}
