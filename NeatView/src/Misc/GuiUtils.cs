using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using NeatView.Controls;

namespace NeatView.Misc
{
    /// <summary>UI-thread and visual-tree helpers.</summary>
    public static class GuiUtils
    {
        /// <summary>
        /// Runs action on the UI thread: at once when called there (or when there is no WPF
        /// application, e.g. in tests), otherwise queued, and waited for when wait is set. Once
        /// the UI thread is shutting down queued work is dropped, unless valuable is set: then it
        /// runs on the calling thread.
        /// </summary>
        public static void Invoke(Action action, bool wait = false, bool valuable = false)
        {
            if (action == null)
                return;

            if (!WpfPresent)
            {
                action();
                return;
            }

            InvokeOnDispatcher(action, wait, valuable);
        }

        /// <summary>Queues action on the UI thread (runs it at once when there is no WPF application).</summary>
        public static void BeginInvoke(Action action)
        {
            if (action == null)
                return;

            if (!WpfPresent)
            {
                action();
                return;
            }

            BeginInvokeOnDispatcher(action);
        }

        // Kept apart so that no WPF type is resolved while WPF is not loaded.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvokeOnDispatcher(Action action, bool wait, bool valuable)
        {
            var dispatcher = CurrentDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            if (dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
            {
                if (valuable)
                    action();
                return;
            }

            if (wait)
                dispatcher.Invoke(action);
            else
                dispatcher.BeginInvoke(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BeginInvokeOnDispatcher(Action action)
        {
            var dispatcher = CurrentDispatcher();
            if (dispatcher == null)
            {
                action();
                return;
            }

            if (!dispatcher.HasShutdownStarted)
                dispatcher.BeginInvoke(action);
        }

        private static Dispatcher CurrentDispatcher() => Application.Current?.Dispatcher;

        private static bool _wpfSeen;

        // WPF is loaded by then in the app; the check keeps tests (no WPF) off WPF types.
        internal static bool WpfPresent
        {
            get
            {
                if (_wpfSeen)
                    return true;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.GetName().Name == "PresentationFramework")
                        return _wpfSeen = true;
                }
                return false;
            }
        }

        /// <summary>The nearest ancestor of child that is a T (visual tree, then logical tree), or null.</summary>
        public static T FindParent<T>(DependencyObject child) where T : class
        {
            var current = child == null ? null : GetParent(child);
            while (current != null)
            {
                if (current is T found)
                    return found;
                current = GetParent(current);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                    return parent;
            }

            if (element is FrameworkContentElement fce)
                return fce.Parent;

            return LogicalTreeHelper.GetParent(element);
        }

        /// <summary>The overlay of the application's main window that shows its dialogs.</summary>
        public static SubDialogOverlay GetRootDialog(this Application application)
        {
            var window = application?.MainWindow;
            if (window == null)
                return null;
            return window.FindVisualChild<SubDialogOverlay>();
        }

        /// <summary>Shows dialog on the overlay without waiting for it to close.</summary>
        public static void AddDialog(this SubDialogOverlay overlay, NeatView.ViewModels.DialogViewModel dialog)
        {
            if (overlay == null || dialog == null)
                return;
            _ = overlay.ShowDialog(dialog);
        }

        /// <summary>Shows an error message over the main window.</summary>
        public static void ShowError(string title, string text)
        {
            Invoke(() =>
            {
                var overlay = GetRootDialog(Application.Current);
                if (overlay != null)
                    _ = overlay.ShowDialog(DialogsUtil.Error(text, title));
                else
                    MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }
    }
}
