using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NeatView.Enum;

namespace NeatView.Extent
{
    /// <summary>Attached properties the library's button styles read: colour and icon.</summary>
    public static class ButtonExtensions
    {
        public static readonly DependencyProperty ButtonColorProperty = DependencyProperty.RegisterAttached(
            "ButtonColor", typeof(ButtonColor), typeof(ButtonExtensions),
            new FrameworkPropertyMetadata(ButtonColor.Default, FrameworkPropertyMetadataOptions.Inherits));

        public static ButtonColor GetButtonColor(DependencyObject element) => (ButtonColor)element.GetValue(ButtonColorProperty);

        public static void SetButtonColor(DependencyObject element, ButtonColor value) => element.SetValue(ButtonColorProperty, value);

        public static readonly DependencyProperty IconProperty = DependencyProperty.RegisterAttached(
            "Icon", typeof(object), typeof(ButtonExtensions), new PropertyMetadata(null));

        public static object GetIcon(DependencyObject element) => element.GetValue(IconProperty);

        public static void SetIcon(DependencyObject element, object value) => element.SetValue(IconProperty, value);

        /// <summary>
        /// Shows icon on the button for a while (e.g. a check mark after copying), then shows
        /// originalIcon (or what the button showed before). Icons given as strings are FlatIcon
        /// keys. The icon is the button's ButtonExtensions.Icon when it has one, else its Content.
        /// </summary>
        public static async Task TemporarilyChangeIconAsync(this Button button, object icon, object originalIcon = null, int millisecondsInterval = 1500)
        {
            if (button == null)
                return;

            var usesIcon = button.ReadLocalValue(IconProperty) != DependencyProperty.UnsetValue || GetIcon(button) != null;
            var before = usesIcon ? GetIcon(button) : button.Content;

            Show(button, usesIcon, ToIcon(icon));
            try
            {
                await Task.Delay(TimeSpan.FromMilliseconds(millisecondsInterval));
            }
            finally
            {
                Show(button, usesIcon, originalIcon != null ? ToIcon(originalIcon) : before);
            }
        }

        private static void Show(Button button, bool usesIcon, object icon)
        {
            if (usesIcon)
                SetIcon(button, icon);
            else
                button.Content = icon;
        }

        private static object ToIcon(object icon) => icon is string key ? NeatView.Controls.FlatIcon.Get(key) : icon;
    }
}
