/*
 * Arranges the tab containers of a ChromeTabControl left to right and appends one extra "+"
 * button, which is not among the panel's children but is kept as an additional visual and logical
 * child. MeasureOverride picks one tab width from the room left after the button, clamped between
 * MinTabWidth and MaxTabWidth, and stores it in _tabWidth. ArrangeOverride then reuses that stored
 * width, so arranging relies on a measure having run first. Clicking the button raises the owning
 * control's NewTabClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NeatView.Controls.TabsControl
{
    /// <summary>
    /// Lays the tab headers out in a row, sharing the width evenly (up to
    /// <see cref="MaxTabWidth"/>) when they don't fit, followed by the "+" <see cref="AddButton"/>
    /// that asks the owning <see cref="ChromeTabControl"/> for a new tab.
    /// </summary>
    public class ChromeTabPanel : Panel
    {
        /// <summary>
        /// Both width limits are registered with AffectsMeasure, so changing either one runs
        /// MeasureOverride again and recomputes the shared tab width.
        /// </summary>
        public static readonly DependencyProperty MaxTabWidthProperty =
            DependencyProperty.Register(nameof(MaxTabWidth), typeof(double), typeof(ChromeTabPanel),
                new FrameworkPropertyMetadata(220.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty MinTabWidthProperty =
            DependencyProperty.Register(nameof(MinTabWidth), typeof(double), typeof(ChromeTabPanel),
                new FrameworkPropertyMetadata(40.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        private readonly Button _addButton;
        /// <summary>
        /// The width the last measure gave every tab; ArrangeOverride reads it again.
        /// </summary>
        private double _tabWidth;

        public ChromeTabPanel()
        {
            _addButton = new Button
            {
                Content = "+",
                Width = 28,
                Margin = new Thickness(4, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Focusable = false,
            };
            // The owner is the templated parent when this panel sits in the control's template.
            // Otherwise the visual tree is walked up until a ChromeTabControl is found, and
            // nothing is raised if there is none.
            _addButton.Click += (s, e) => (TemplatedParent as ChromeTabControl ?? FindOwner())?.RaiseNewTabClicked();
            AddVisualChild(_addButton);
            AddLogicalChild(_addButton);
        }

        /// <summary>The button after the last tab that opens a new tab.</summary>
        public Button AddButton => _addButton;

        public double MaxTabWidth
        {
            get => (double)GetValue(MaxTabWidthProperty);
            set => SetValue(MaxTabWidthProperty, value);
        }

        public double MinTabWidth
        {
            get => (double)GetValue(MinTabWidthProperty);
            set => SetValue(MinTabWidthProperty, value);
        }

        private ChromeTabControl FindOwner()
        {
            DependencyObject current = this;
            while (current != null && current is not ChromeTabControl)
                current = VisualTreeHelper.GetParent(current);
            return current as ChromeTabControl;
        }

        /// <summary>
        /// The button is not in InternalChildren, so it is counted here and returned as the last
        /// visual child, after every tab.
        /// </summary>
        protected override int VisualChildrenCount => base.VisualChildrenCount + 1;

        protected override Visual GetVisualChild(int index)
        {
            int count = base.VisualChildrenCount;
            if (index == count)
                return _addButton;
            return base.GetVisualChild(index);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _addButton.Measure(availableSize);
            var addSize = _addButton.DesiredSize;

            int count = InternalChildren.Count;
            double height = addSize.Height;
            double available = double.IsInfinity(availableSize.Width)
                ? double.PositiveInfinity
                : Math.Max(0, availableSize.Width - addSize.Width);

            // Example: a 28-wide button with its 4 margin measures 32, so 532 of width leaves 500.
            // Three tabs then get 166.67 each and ten tabs 50. Twenty tabs would get 25 each but
            // are raised to the 40 minimum and overflow. With unbounded width every tab gets
            // MaxTabWidth.
            _tabWidth = count == 0 ? 0 : Math.Max(MinTabWidth, Math.Min(MaxTabWidth, available / count));

            double width = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(_tabWidth, availableSize.Height));
                // A tab narrower than the shared width adds only its own desired width, and
                // ArrangeOverride gives it the same width.
                width += Math.Min(_tabWidth, child.DesiredSize.Width);
                height = Math.Max(height, child.DesiredSize.Height);
            }

            return new Size(width + addSize.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                double w = Math.Min(_tabWidth, child.DesiredSize.Width);
                child.Arrange(new Rect(x, 0, w, finalSize.Height));
                x += w;
            }

            var addSize = _addButton.DesiredSize;
            // The button goes just after the last tab and is centered vertically in the panel's
            // height.
            _addButton.Arrange(new Rect(x, (finalSize.Height - addSize.Height) / 2, addSize.Width, addSize.Height));
            return finalSize;
        }
    }
}
