using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NeatView.Controls.TabsControl;
using NeatView.ViewModels;
using NeatView.Views;

namespace NeatView.Controls
{
    /// <summary>
    /// Shows dialog view models over its owner. Placed last in a view's grid it covers that view;
    /// each shown dialog gets a layer with a dimmed background and the dialog's view (made by
    /// <see cref="DialogViewModel.CreateControl"/>) in the middle. <see cref="ShowDialog"/>
    /// completes with the dialog's result once the dialog closes, and the layer is removed.
    /// Dialogs shown while another is open stack on top of it. Esc and Enter go to the top
    /// dialog's EscCommand and EnterCommand.
    /// </summary>
    public class SubDialogOverlay : Grid, IDisposable
    {
        private static readonly Brush DefaultBackground = CreateDefaultBackground();

        public static readonly DependencyProperty IsBackgroundBorderVisibleProperty =
            DependencyProperty.Register(nameof(IsBackgroundBorderVisible), typeof(bool), typeof(SubDialogOverlay), new PropertyMetadata(false));

        public static readonly DependencyProperty IsAnimationEnabledProperty =
            DependencyProperty.Register(nameof(IsAnimationEnabled), typeof(bool), typeof(SubDialogOverlay), new PropertyMetadata(true));

        public SubDialogOverlay()
        {
            Visibility = Visibility.Collapsed;
            // Above the other children of the owner's grid whatever its place in the markup.
            Panel.SetZIndex(this, 1000);
            Grid.SetRowSpan(this, 100);
            Grid.SetColumnSpan(this, 100);
        }

        /// <summary>True while a modal (non-static) dialog with a dimmed background is shown.</summary>
        public bool IsBackgroundBorderVisible
        {
            get => (bool)GetValue(IsBackgroundBorderVisibleProperty);
            private set => SetValue(IsBackgroundBorderVisibleProperty, value);
        }

        /// <summary>Whether a dialog fades in when shown.</summary>
        public bool IsAnimationEnabled
        {
            get => (bool)GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        /// <summary>Number of dialogs currently shown.</summary>
        public int DialogsCount => Children.OfType<Layer>().Count();

        /// <summary>The dialogs shown, the topmost last.</summary>
        public IReadOnlyList<DialogViewModel> Dialogs => Children.OfType<Layer>().Select(layer => layer.Dialog).ToList();

        #region Global overlays

        /// <summary>
        /// The overlay of the application's main window (the tabbed window's, a dialog window's,
        /// or the first one in its visual tree). Null when there is none.
        /// </summary>
        public static SubDialogOverlay GetGlobalOverlay()
        {
            var window = GetHostWindow();
            if (window == null)
                return null;
            if (!window.Dispatcher.CheckAccess())
                return window.Dispatcher.Invoke(GetGlobalOverlay);

            switch (window)
            {
                case TabbedWindow tabbed:
                    return tabbed.SubDialogOverlay;
                case Dialog dialog:
                    return dialog.SubDialogOverlay;
                default:
                    return window.FindVisualChild<SubDialogOverlay>();
            }
        }

        /// <summary>
        /// The main window's layer for dialogs that cover the whole window; each
        /// <see cref="DialogsControl.Create"/> adds an overlay on top. Null without a main window.
        /// </summary>
        public static DialogsControl GetDialogsOverlay()
        {
            var window = GetHostWindow();
            if (window == null)
                return null;
            if (!window.Dispatcher.CheckAccess())
                return window.Dispatcher.Invoke(GetDialogsOverlay);

            switch (window)
            {
                case TabbedWindow tabbed:
                    return tabbed.DialogsControl;
                case Dialog dialog:
                    return dialog.DialogsControl;
                default:
                    return window.FindVisualChild<DialogsControl>();
            }
        }

        private static Window GetHostWindow()
        {
            var app = Application.Current;
            if (app == null)
                return null;
            if (!app.Dispatcher.CheckAccess())
                return app.Dispatcher.Invoke(GetHostWindow);
            return app.MainWindow
                   ?? app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                   ?? app.Windows.OfType<Window>().FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// Shows the dialog over the owner and completes with its result (DialogResult) when it
        /// closes.
        /// </summary>
        /// <param name="dialog">The dialog view model; its view is created here.</param>
        /// <param name="stretchContent">Stretch the view over the overlay instead of centring it.</param>
        /// <param name="parentDialog">The dialog this one belongs to: when it closes, this one closes too.</param>
        /// <param name="showBackground">Dim (and block) the owner behind the dialog.</param>
        /// <param name="unfoldPopups">When this overlay lives in a popup, show the dialog over
        /// the whole window instead of inside the popup.</param>
        /// <param name="margin">Margin around the dialog's view.</param>
        public Task<bool> ShowDialog(DialogViewModel dialog, bool stretchContent = false, DialogViewModel parentDialog = null,
            bool showBackground = true, bool unfoldPopups = false, Thickness margin = default)
        {
            if (dialog == null)
                throw new ArgumentNullException(nameof(dialog));
            if (!Dispatcher.CheckAccess())
                return Dispatcher.Invoke(() => ShowDialog(dialog, stretchContent, parentDialog, showBackground, unfoldPopups, margin));

            if (unfoldPopups && IsInPopup())
            {
                var windowOverlay = GetDialogsOverlay()?.Create();
                if (windowOverlay != null)
                    return ShowAndDispose(windowOverlay, dialog, stretchContent, parentDialog, showBackground, margin);
            }

            return ShowLayer(dialog, stretchContent, parentDialog, showBackground, false, margin);
        }

        private static async Task<bool> ShowAndDispose(SubDialogOverlay overlay, DialogViewModel dialog, bool stretchContent,
            DialogViewModel parentDialog, bool showBackground, Thickness margin)
        {
            try
            {
                return await overlay.ShowLayer(dialog, stretchContent, parentDialog, showBackground, false, margin);
            }
            finally
            {
                overlay.Dispose();
            }
        }

        /// <summary>
        /// Shows a dialog that stays as the owner's content (not modal, no dimming) until it
        /// closes itself, e.g. a browser hosted in a picker or the start-up dialog.
        /// </summary>
        public void ShowStaticDialog(DialogViewModel dialog, bool stretchContent = true, DialogViewModel parentDialog = null)
        {
            if (dialog == null)
                throw new ArgumentNullException(nameof(dialog));
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => ShowStaticDialog(dialog, stretchContent, parentDialog));
                return;
            }

            _ = ShowLayer(dialog, stretchContent, parentDialog, false, true, default);
        }

        /// <summary>
        /// Shows a plain message with a title and an OK button; completes when it is dismissed.
        /// </summary>
        public Task ShowNotificationMessage(string title, string message)
        {
            if (!Dispatcher.CheckAccess())
                return Dispatcher.Invoke(() => ShowNotificationMessage(title, message));

            var completion = new TaskCompletionSource<bool>();
            var ok = new Button { Content = "OK", MinWidth = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            var panel = new StackPanel { Margin = new Thickness(16), MaxWidth = 480 };
            if (!string.IsNullOrEmpty(title))
                panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, FontSize = 14, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new TextBlock { Text = message ?? string.Empty, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(ok);

            var layer = new Layer(null, false);
            layer.SetContent(panel, false, DefaultBackground, true, default);
            ok.Click += (s, e) =>
            {
                RemoveLayer(layer);
                completion.TrySetResult(true);
            };
            AddLayer(layer);
            layer.Loaded += (s, e) => ok.Focus();
            return completion.Task;
        }

        private async Task<bool> ShowLayer(DialogViewModel dialog, bool stretchContent, DialogViewModel parentDialog, bool showBackground,
            bool isStatic, Thickness margin)
        {
            // A view model shown again after it was closed starts a new round.
            dialog.Reset();

            var view = dialog.CreateControl();
            var layer = new Layer(dialog, isStatic);
            layer.SetContent(view, stretchContent, isStatic ? Brushes.Transparent : DefaultBackground, showBackground, margin);

            // A dialog belonging to another one goes away with it.
            EventHandler onParentClosed = (s, e) => dialog.ForceClose(false);
            if (parentDialog != null)
            {
                if (parentDialog.IsClosed)
                    dialog.ForceClose(false);
                else
                    parentDialog.Closed += onParentClosed;
            }

            RoutedEventHandler onLoaded = null;
            onLoaded = async (s, e) =>
            {
                view.Loaded -= onLoaded;
                FocusFirst(view);
                await dialog.Load();
            };
            view.Loaded += onLoaded;

            AddLayer(layer);
            try
            {
                return await dialog.WaitForClose();
            }
            finally
            {
                if (parentDialog != null)
                    parentDialog.Closed -= onParentClosed;
                RemoveLayer(layer);
            }
        }

        private void AddLayer(Layer layer)
        {
            Children.Add(layer);
            UpdateState();
            if (IsAnimationEnabled)
                layer.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(150)));
        }

        private void RemoveLayer(Layer layer)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => RemoveLayer(layer));
                return;
            }
            if (Children.Contains(layer))
                Children.Remove(layer);
            UpdateState();
        }

        private void UpdateState()
        {
            var layers = Children.OfType<Layer>().ToList();
            Visibility = layers.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            IsBackgroundBorderVisible = layers.Any(l => !l.IsStatic && l.ShowsBackground);
            // Only the top layer takes input; the ones below stay visible but inert.
            for (int i = 0; i < layers.Count; i++)
                layers[i].IsEnabled = i == layers.Count - 1 || layers[i].IsStatic && !layers.Skip(i + 1).Any(l => l.ShowsBackground);
        }

        private bool IsInPopup()
        {
            DependencyObject current = this;
            while (current != null)
            {
                if (current is Popup)
                    return true;
                var parent = current is Visual ? VisualTreeHelper.GetParent(current) : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
            }
            // A popup's content root has no visual parent; its logical parent is the Popup.
            return PresentationSource.FromVisual(this)?.RootVisual is FrameworkElement root && root.Parent is Popup;
        }

        private static void FocusFirst(FrameworkElement view)
        {
            if (view.Focusable)
            {
                view.Focus();
                return;
            }
            view.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled)
                return;

            // A static dialog (a hosted page) keeps its keys; a key from inside a nested overlay that
            // shows a dialog of its own is that overlay's, which sees it after this one.
            var top = Children.OfType<Layer>().LastOrDefault();
            var dialog = top?.Dialog;
            if (dialog == null || top.IsStatic || !dialog.IsFocused() || IsForInnerOverlay(e.OriginalSource as DependencyObject))
                return;

            ICommand command = e.Key == Key.Escape ? dialog.EscCommand
                : e.Key == Key.Enter && !(e.OriginalSource is TextBox { AcceptsReturn: true }) ? dialog.EnterCommand
                : null;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
                e.Handled = true;
            }
        }

        private bool IsForInnerOverlay(DependencyObject source)
        {
            for (var c = source; c != null && !ReferenceEquals(c, this);
                 c = c is Visual ? VisualTreeHelper.GetParent(c) : LogicalTreeHelper.GetParent(c))
            {
                if (c is SubDialogOverlay inner && inner.Children.OfType<Layer>().LastOrDefault() is { IsStatic: false })
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Closes the dialogs still shown and, for an overlay made by
        /// <see cref="DialogsControl.Create"/>, removes it from the window.
        /// </summary>
        public void Dispose()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(Dispose);
                return;
            }

            foreach (var layer in Children.OfType<Layer>().ToList())
                layer.Dialog?.ForceClose(false);
            Children.Clear();
            UpdateState();

            if (Parent is DialogsControl host)
                host.Remove(this);
        }

        private static Brush CreateDefaultBackground()
        {
            var brush = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
            brush.Freeze();
            return brush;
        }

        /// <summary>One shown dialog: the dimmed background and the view on top of it.</summary>
        private sealed class Layer : Grid
        {
            public Layer(DialogViewModel dialog, bool isStatic)
            {
                Dialog = dialog;
                IsStatic = isStatic;
            }

            public DialogViewModel Dialog { get; }

            public bool IsStatic { get; }

            public bool ShowsBackground { get; private set; }

            public void SetContent(FrameworkElement view, bool stretchContent, Brush background, bool showBackground, Thickness margin)
            {
                ShowsBackground = showBackground;
                // Without a background the owner stays usable around the dialog.
                Background = showBackground || IsStatic ? background : null;

                if (view.Parent is Panel oldPanel)
                    oldPanel.Children.Remove(view);
                else if (view.Parent is ContentControl oldHost)
                    oldHost.Content = null;
                else if (view.Parent is Decorator oldDecorator)
                    oldDecorator.Child = null;

                if (stretchContent || IsStatic)
                {
                    view.HorizontalAlignment = HorizontalAlignment.Stretch;
                    view.VerticalAlignment = VerticalAlignment.Stretch;
                    view.Margin = margin;
                    Children.Add(view);
                    return;
                }

                var frame = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = margin,
                    Child = view,
                };
                frame.SetResourceReference(Border.BackgroundProperty, SystemColors.WindowBrushKey);
                Children.Add(frame);
            }
        }
    }
}
