using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalmeLio.Core.Localization;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.Views;

namespace NeatView.ViewModels
{
    /// <summary>
    /// View model of the main window (TabbedWindow): the window's size, place and state (saved by
    /// the subclass), its menu, its tray icon, and the close sequence (ShouldCancelClosingAsync,
    /// then close to tray when CloseToTray, then OnMainWindowClosed). The window hands itself over
    /// with <see cref="Attach"/>.
    /// </summary>
    public class TabbedWindowViewModel : ViewModelBase
    {
        private Window _window;
        private System.Windows.Forms.NotifyIcon _trayIcon;
        private bool _closeConfirmed;
        private bool _closingChecked;

        public virtual IEnumerable MainMenuItems { get; set; }

        public virtual string AppName => null;

        public virtual BitmapFrame Icon => null;

        public virtual ImageSource TrayIcon => null;

        public virtual ContextMenu TrayContextMenu => null;

        public virtual BitmapImage Logo => null;

        public virtual double Width { get; set; } = 1024;

        public virtual double Height { get; set; } = 640;

        public virtual double Top { get; set; }

        public virtual double Left { get; set; }

        public virtual bool IsMaximized { get; set; }

        public virtual bool CloseToTray { get; set; }

        /// <summary>The main window (null until attached).</summary>
        public TabbedWindow Window => _window as TabbedWindow;

        /// <summary>The window's tabs.</summary>
        public ChromeTabControl TabControl => (_window as TabbedWindow)?.TabControl;

        /// <summary>
        /// Joins the window: its size and place come from the view model, and its Loaded,
        /// Closing and Closed events and the language change reach the view model.
        /// </summary>
        public void Attach(Window window)
        {
            if (_window == window)
                return;

            _window = window ?? throw new ArgumentNullException(nameof(window));

            if (window.WindowStartupLocation != WindowStartupLocation.CenterScreen)
            {
                window.Top = Top;
                window.Left = Left;
            }
            window.Width = Width;
            window.Height = Height;
            // The icons are the subclass's (built from resource names); one that cannot be built
            // leaves the window and the tray without it instead of stopping the start.
            var icon = TryGetIcon(() => Icon);
            if (icon != null)
                window.Icon = icon;
            if (!string.IsNullOrEmpty(AppName))
                window.Title = AppName;
            if (window is TabbedWindow tabbed)
                tabbed.TabControl.SelectionChanged += (s, e) =>
                {
                    if (ReferenceEquals(e.OriginalSource, tabbed.TabControl))
                        UpdateTitle();
                };

            window.Loaded += (s, e) => OnMainWindowLoaded(e);
            window.Closing += (s, e) => OnMainWindowClosing(e);
            window.Closed += (s, e) =>
            {
                RemoveTrayIcon();
                OnMainWindowClosed();
            };
            window.SizeChanged += (s, e) => SavePlacement();
            window.LocationChanged += (s, e) => SavePlacement();
            window.StateChanged += (s, e) =>
            {
                if (window.WindowState != WindowState.Minimized)
                    IsMaximized = window.WindowState == WindowState.Maximized;
            };

            Loc.Current.PropertyChanged += (s, e) => GuiUtils.Invoke(OnLanguageChanged);

            ShowTrayIcon();
        }

        private void SavePlacement()
        {
            if (_window == null || _window.WindowState != WindowState.Normal)
                return;
            Width = _window.Width;
            Height = _window.Height;
            Top = _window.Top;
            Left = _window.Left;
        }

        protected virtual void OnMainWindowLoaded(RoutedEventArgs obj)
        {
        }

        /// <summary>
        /// The close is held while ShouldCancelClosingAsync decides; when it lets the window go,
        /// the window is closed again (to tray instead when CloseToTray is set).
        /// </summary>
        protected virtual void OnMainWindowClosing(CancelEventArgs obj)
        {
            if (_closeConfirmed)
                return;

            obj.Cancel = true;
            if (_closingChecked)
                return;

            _closingChecked = true;
            _ = ConfirmClose();
        }

        private async Task ConfirmClose()
        {
            bool cancel;
            try
            {
                cancel = await ShouldCancelClosingAsync();
            }
            finally
            {
                _closingChecked = false;
            }

            if (cancel)
                return;

            if (CloseToTray)
            {
                HideWindow();
                return;
            }

            _closeConfirmed = true;
            _window?.Close();
        }

        /// <summary>Returns true to keep the window open.</summary>
        protected virtual Task<bool> ShouldCancelClosingAsync() => Task.FromResult(false);

        protected virtual void OnMainWindowClosed()
        {
        }

        protected virtual void OnLanguageChanged()
        {
        }

        /// <summary>Brings the window back from the tray or the task bar and activates it.</summary>
        public void ShowWindow()
        {
            GuiUtils.Invoke(() =>
            {
                if (_window == null)
                    return;
                _window.Show();
                if (_window.WindowState == WindowState.Minimized)
                    _window.WindowState = IsMaximized ? WindowState.Maximized : WindowState.Normal;
                _window.Activate();
                _window.Topmost = true;
                _window.Topmost = false;
                _window.Focus();
            });
        }

        /// <summary>Hides the window; the tray icon brings it back.</summary>
        public void HideWindow()
        {
            GuiUtils.Invoke(() => _window?.Hide());
        }

        /// <summary>
        /// The window title: the selected tab's title and the app name (the app name alone when no
        /// tab is selected).
        /// </summary>
        public void UpdateTitle()
        {
            if (_window == null)
                return;

            string tabTitle = ((TabControl?.SelectedItem as ContentControl)?.Content as FrameworkElement)?.DataContext is DialogViewModel dialog
                ? dialog.Title
                : null;
            if (string.IsNullOrEmpty(tabTitle))
                _window.Title = AppName ?? string.Empty;
            else
                _window.Title = string.IsNullOrEmpty(AppName) ? tabTitle : tabTitle + " - " + AppName;
        }

        private static T TryGetIcon<T>(Func<T> getter) where T : class
        {
            try
            {
                return getter();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void ShowTrayIcon()
        {
            var source = TryGetIcon(() => TrayIcon);
            if (source == null || _trayIcon != null)
                return;

            try
            {
                _trayIcon = new System.Windows.Forms.NotifyIcon
                {
                    Icon = ToIcon(source),
                    Text = Truncate(AppName, 63),
                    Visible = true,
                };
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is ArgumentException || ex is InvalidOperationException)
            {
                _trayIcon = null;
                return;
            }

            _trayIcon.DoubleClick += (s, e) => ShowWindow();
            _trayIcon.MouseUp += (s, e) =>
            {
                if (e.Button != System.Windows.Forms.MouseButtons.Right)
                    return;
                GuiUtils.Invoke(() =>
                {
                    var menu = TrayContextMenu;
                    if (menu == null)
                        return;
                    menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    menu.IsOpen = true;
                    if (_window != null)
                        _window.Activate();
                });
            };
        }

        private void RemoveTrayIcon()
        {
            if (_trayIcon == null)
                return;
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            _trayIcon = null;
        }

        private static string Truncate(string text, int length)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return text.Length <= length ? text : text.Substring(0, length);
        }

        private static System.Drawing.Icon ToIcon(ImageSource source)
        {
            if (!(source is BitmapSource bitmap))
                throw new NotSupportedException("The tray icon must be a bitmap.");

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            using var image = new System.Drawing.Bitmap(stream);
            using var small = new System.Drawing.Bitmap(image, new System.Drawing.Size(32, 32));
            var handle = small.GetHicon();
            try
            {
                // Cloned so that the icon owns its own handle.
                using var fromHandle = System.Drawing.Icon.FromHandle(handle);
                return (System.Drawing.Icon)fromHandle.Clone();
            }
            finally
            {
                DestroyIcon(handle);
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);
    }
}
