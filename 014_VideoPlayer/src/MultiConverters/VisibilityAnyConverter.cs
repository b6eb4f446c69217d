/*
 * Shows an element when any one of several bound values is true, and collapses it otherwise.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MultiConverters
{
    internal sealed class VisibilityAnyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // OfType<bool> skips non-bool entries, so an empty array, or one with no true bool,
            // gives Collapsed.
            if (values.OfType<bool>().Any(_ => _))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
