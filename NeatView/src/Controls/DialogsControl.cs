using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls
{
    /// <summary>
    /// The window-wide layer for dialogs that must cover the whole window, whatever tab or view
    /// asked for them. <see cref="Create"/> adds a new <see cref="SubDialogOverlay"/> on top of
    /// the ones already there; disposing that overlay removes it again.
    /// </summary>
    public class DialogsControl : Grid
    {
        public DialogsControl()
        {
            Panel.SetZIndex(this, 2000);
            Grid.SetRowSpan(this, 100);
            Grid.SetColumnSpan(this, 100);
            Visibility = Visibility.Collapsed;
        }

        /// <summary>A new overlay on top of the window; dispose it when its dialogs are done.</summary>
        public SubDialogOverlay Create()
        {
            if (!Dispatcher.CheckAccess())
                return Dispatcher.Invoke(Create);

            var overlay = new SubDialogOverlay();
            Children.Add(overlay);
            Visibility = Visibility.Visible;
            return overlay;
        }

        internal void Remove(SubDialogOverlay overlay)
        {
            Children.Remove(overlay);
            if (!Children.OfType<UIElement>().Any())
                Visibility = Visibility.Collapsed;
        }
    }
}
