using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.ViewModels;

namespace NeatView.Controls.TabsControl
{
    /// <summary>
    /// One tab of a <see cref="ChromeTabControl"/>: its DataContext is the dialog view model, its
    /// Content the view, its header the dialog's icon and title with a close button.
    /// </summary>
    public class ChromeTabItem : TabItem
    {
        public static readonly RoutedCommand CloseTabCommand = new RoutedCommand(nameof(CloseTabCommand), typeof(ChromeTabItem));

        public static readonly DependencyProperty IsClosableProperty =
            DependencyProperty.Register(nameof(IsClosable), typeof(bool), typeof(ChromeTabItem), new PropertyMetadata(true));

        static ChromeTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChromeTabItem), new FrameworkPropertyMetadata(typeof(ChromeTabItem)));
        }

        public ChromeTabItem()
        {
            CommandBindings.Add(new CommandBinding(CloseTabCommand, (s, e) => Close(), (s, e) => e.CanExecute = IsClosable));
        }

        public bool IsClosable
        {
            get => (bool)GetValue(IsClosableProperty);
            set => SetValue(IsClosableProperty, value);
        }

        /// <summary>The dialog shown in this tab.</summary>
        public DialogViewModel Dialog => DataContext as DialogViewModel;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Middle click closes the tab, as in browsers.
            if (e.ChangedButton == MouseButton.Middle && IsClosable)
            {
                Close();
                e.Handled = true;
                return;
            }
            base.OnMouseDown(e);
        }

        private void Close()
        {
            var owner = ItemsControl.ItemsControlFromItemContainer(this) as ChromeTabControl;
            var manager = owner?.TabsControlManager;
            if (manager != null && Dialog != null)
                manager.Close(Dialog);
            else
                owner?.Items.Remove(this);
        }
    }
}
