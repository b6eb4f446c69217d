/*
 * Brings a minimized or hidden Window or Dialog back to the foreground and gives it focus. Both
 * overloads follow the same steps.
 */
using System.Windows;
using NeatView.Views;

namespace DalmeLio.Dialogs.Misc;

public static class GuiExtensions {

    public static void BringToFront(this Window wnd) {
        if (wnd.WindowState == WindowState.Minimized) {
            wnd.WindowState = WindowState.Normal;
        }
        wnd.ShowInTaskbar = true;
        wnd.Visibility = Visibility.Visible;
        wnd.Activate();
        // Briefly setting Topmost and then clearing it raises the window above others without
        // leaving it pinned on top.
        wnd.Topmost = true;
        wnd.Topmost = false;
        wnd.Focus();
    }

    public static void BringToFront(this Dialog wnd) {
        if (wnd.WindowState == WindowState.Minimized) {
            wnd.WindowState = WindowState.Normal;
        }
        wnd.ShowInTaskbar = true;
        wnd.Visibility = Visibility.Visible;
        wnd.Activate();
        wnd.Topmost = true;
        wnd.Topmost = false;
        wnd.Focus();
    }
}
