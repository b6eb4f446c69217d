using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;

namespace NeatView.Controls
{
    /// <summary>
    /// A window drawing its own title bar (icon, title, <see cref="AdditionalButtonsContainer"/>,
    /// minimise/maximise/close) over the client area through <see cref="WindowChrome"/>. The
    /// application's main window also owns the <see cref="MsgWnd"/> message window.
    /// </summary>
    public class CustomChromeWindow : Window
    {
        public static readonly DependencyProperty AdditionalButtonsContainerProperty =
            DependencyProperty.Register(nameof(AdditionalButtonsContainer), typeof(Panel), typeof(CustomChromeWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleBarHeightProperty =
            DependencyProperty.Register(nameof(TitleBarHeight), typeof(double), typeof(CustomChromeWindow), new PropertyMetadata(32.0, OnTitleBarHeightChanged));

        /// <summary>Full-screen mode (viewers): no title bar, maximised over the whole screen.</summary>
        public static readonly DependencyProperty IsFullScreenModeProperty =
            DependencyProperty.Register(nameof(IsFullScreenMode), typeof(bool), typeof(CustomChromeWindow), new PropertyMetadata(false, OnIsFullScreenModeChanged));

        private WindowState _stateBeforeFullScreen;

        static CustomChromeWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomChromeWindow), new FrameworkPropertyMetadata(typeof(CustomChromeWindow)));
        }

        public CustomChromeWindow()
        {
            AdditionalButtonsContainer = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Stretch };
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = TitleBarHeight,
                ResizeBorderThickness = new Thickness(6),
                GlassFrameThickness = new Thickness(0),
                UseAeroCaptionButtons = false,
            });

            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (s, e) => SystemCommands.CloseWindow(this)));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow(this),
                (s, e) => e.CanExecute = ResizeMode != ResizeMode.NoResize));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (s, e) => SystemCommands.MaximizeWindow(this),
                (s, e) => e.CanExecute = ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, (s, e) => SystemCommands.RestoreWindow(this)));
        }

        /// <summary>Panel in the title bar, left of the caption buttons, for extra buttons.</summary>
        public Panel AdditionalButtonsContainer
        {
            get => (Panel)GetValue(AdditionalButtonsContainerProperty);
            set => SetValue(AdditionalButtonsContainerProperty, value);
        }

        public double TitleBarHeight
        {
            get => (double)GetValue(TitleBarHeightProperty);
            set => SetValue(TitleBarHeightProperty, value);
        }

        public bool IsFullScreenMode
        {
            get => (bool)GetValue(IsFullScreenModeProperty);
            set => SetValue(IsFullScreenModeProperty, value);
        }

        private static void OnIsFullScreenModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (CustomChromeWindow)d;
            if ((bool)e.NewValue)
            {
                window._stateBeforeFullScreen = window.WindowState;
                // Restored first so that maximising again covers the screen without the title bar.
                window.WindowState = WindowState.Normal;
                window.WindowState = WindowState.Maximized;
            }
            else
            {
                window.WindowState = window._stateBeforeFullScreen;
            }
        }

        /// <summary>
        /// The hidden message window receiving hotkeys and messages from other instances; made
        /// for the application's main window when its handle is created, otherwise null.
        /// </summary>
        public MessageWindow MsgWnd { get; private set; }

        private static void OnTitleBarHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chrome = WindowChrome.GetWindowChrome((Window)d);
            if (chrome != null)
                chrome.CaptionHeight = (double)e.NewValue;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (MsgWnd == null && Application.Current?.MainWindow == this)
                MsgWnd = new MessageWindow();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            MsgWnd?.Dispose();
        }
    }
}
