using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NeatView.Views
{
    /// <summary>
    /// The main window's layer for chrome popups (notifications, transfers, settings): popups are
    /// added once and shown one at a time. While one is open a transparent "closing border"
    /// covers the window; clicking it hides every popup and raises <see cref="ClosedAll"/>.
    /// </summary>
    public class PopupOverlay : Grid
    {
        private readonly Border _closingBorder;

        public PopupOverlay()
        {
            Panel.SetZIndex(this, 500);
            Grid.SetRowSpan(this, 100);
            Grid.SetColumnSpan(this, 100);

            _closingBorder = new Border
            {
                // Transparent but hit-testable, so a click anywhere outside the popup closes it.
                Background = Brushes.Transparent,
                Visibility = Visibility.Collapsed,
            };
            _closingBorder.MouseDown += OnClosingBorderMouseDown;
            Children.Add(_closingBorder);
        }

        /// <summary>
        /// Raised when popups are closed together; the argument is the element kept open (or null
        /// when all were closed), so its owner can ignore the event.
        /// </summary>
        public event EventHandler<UIElement> ClosedAll;

        /// <summary>Adds a popup to the overlay (above the closing border).</summary>
        public void Add(UIElement popup)
        {
            if (popup == null || Children.Contains(popup))
                return;
            Children.Add(popup);
        }

        /// <summary>Hides every popup except <paramref name="except"/> and tells their owners.</summary>
        public void HideAll(UIElement except = null)
        {
            foreach (var child in Children.OfType<UIElement>().Where(c => c != _closingBorder && c != except).ToList())
                child.Visibility = Visibility.Hidden;
            ClosedAll?.Invoke(this, except);
        }

        public void ShowClosingBorder()
        {
            _closingBorder.Visibility = Visibility.Visible;
        }

        public void HideClosingBorder()
        {
            // Stays while another popup is still open.
            bool anyOpen = Children.OfType<UIElement>().Any(c => c != _closingBorder && c.Visibility == Visibility.Visible);
            if (!anyOpen)
                _closingBorder.Visibility = Visibility.Collapsed;
        }

        private void OnClosingBorderMouseDown(object sender, MouseButtonEventArgs e)
        {
            HideAll(null);
            _closingBorder.Visibility = Visibility.Collapsed;
            e.Handled = true;
        }
    }
}
