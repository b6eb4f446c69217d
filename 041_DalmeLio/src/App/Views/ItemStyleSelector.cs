/*
 * Style selector that gives read-only browser items the alternate style and every other item,
 * including null, the default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    public sealed class ItemStyleSelector: StyleSelector
    {
        public Style DefaultStyle { get; set; }
        public Style AlternateStyle { get; set; }

        public override Style SelectStyle(object value, DependencyObject container)
        {
            return value is ReadOnlyBrowserItemViewModel ? AlternateStyle : DefaultStyle;
        }
    }
}
