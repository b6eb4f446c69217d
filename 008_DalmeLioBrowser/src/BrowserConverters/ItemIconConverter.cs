/*
 * Turns a browser item view model into a new icon control bound to that item, for use in WPF data
 * bindings.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Panel.File;

namespace BrowserConverters
{
    internal sealed class ItemIconConverter : System.Windows.Data.IValueConverter
    {
        public System.Object Convert(System.Object o, System.Type type, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value yields an icon whose File is null.
            var vm = (DalmeLio.Browser.Item.BrowserItemViewModel)o;

            return new DalmeLio.Browser.Controls.ItemIcon
            {
                File = vm
            };
        }

        public System.Object ConvertBack(System.Object o, System.Type type, System.Object parameter, System.Globalization.CultureInfo culture)
            => throw new System.NotImplementedException();
    }
}
