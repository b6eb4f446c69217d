// Replacement for the Notifications.Wpf package (not served here), with only the members DalmeLio
// calls: a toast is a small borderless window stacked in the bottom-right corner of the work area
// that closes itself after its expiration time (5 s unless given) or when clicked.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notifications.Wpf
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error
    }

    public class NotificationManager
    {
        private static readonly TimeSpan DefaultExpiration = TimeSpan.FromSeconds(5);
        private static readonly List<Window> OpenToasts = new List<Window>();
        private readonly Dispatcher _dispatcher;

        public NotificationManager(Dispatcher dispatcher = null)
        {
            _dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Shows a toast over the desktop. With showOnlyIfWindowIsNotActive, nothing is shown while
        /// the application's main window is the active window (the user already sees the app).
        /// </summary>
        public void Show(string title, string message, TimeSpan? expirationTime = null, Action onClick = null,
            bool showOnlyIfWindowIsNotActive = false, NotificationType type = NotificationType.Information)
        {
            _dispatcher.Invoke(() =>
            {
                if (showOnlyIfWindowIsNotActive && Application.Current?.MainWindow?.IsActive == true)
                    return;
                ShowToast(title, message, type, expirationTime, onClick, null, null, null);
            });
        }

        /// <summary>
        /// Shows a toast for the tray icon, with callbacks when it appears, expires or is closed by
        /// the user. notifyIcon names the icon the toast belongs to (kept for the caller; the toast
        /// shows the text only).
        /// </summary>
        public void ShowNotifyIconNotification(string title, string message, TimeSpan? expirationTime = null,
            Action onClick = null, Action onShow = null, Action onExpire = null, Action onClose = null,
            string NotifyIcon = null, NotificationType type = NotificationType.Information)
        {
            _dispatcher.Invoke(() => ShowToast(title, message, type, expirationTime, onClick, onShow, onExpire, onClose));
        }

        private static void ShowToast(string title, string message, NotificationType type, TimeSpan? expirationTime,
            Action onClick, Action onShow, Action onExpire, Action onClose)
        {
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = title ?? string.Empty, FontWeight = FontWeights.Bold, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = message ?? string.Empty, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });

            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                ShowActivated = false,
                Width = 320,
                SizeToContent = SizeToContent.Height,
                Background = new SolidColorBrush(ColorOf(type)),
                Content = panel,
            };

            bool closedByUser = true;
            var timer = new DispatcherTimer { Interval = expirationTime ?? DefaultExpiration };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                closedByUser = false;
                onExpire?.Invoke();
                window.Close();
            };
            window.MouseLeftButtonUp += (s, e) =>
            {
                onClick?.Invoke();
                window.Close();
            };
            window.Closed += (s, e) =>
            {
                timer.Stop();
                OpenToasts.Remove(window);
                Arrange();
                if (closedByUser)
                    onClose?.Invoke();
            };
            window.Loaded += (s, e) => Arrange();

            OpenToasts.Add(window);
            window.Show();
            onShow?.Invoke();
            timer.Start();
        }

        /// <summary>Stacks the open toasts upwards from the bottom-right corner of the work area.</summary>
        private static void Arrange()
        {
            var area = SystemParameters.WorkArea;
            double bottom = area.Bottom - 8;
            for (int i = OpenToasts.Count - 1; i >= 0; i--)
            {
                var toast = OpenToasts[i];
                double height = toast.ActualHeight > 0 ? toast.ActualHeight : 80;
                toast.Left = area.Right - toast.Width - 8;
                toast.Top = bottom - height;
                bottom = toast.Top - 8;
            }
        }

        private static Color ColorOf(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.Success:
                    return Color.FromRgb(46, 125, 50);
                case NotificationType.Warning:
                    return Color.FromRgb(237, 108, 2);
                case NotificationType.Error:
                    return Color.FromRgb(198, 40, 40);
                default:
                    return Color.FromRgb(2, 119, 189);
            }
        }
    }
}
