/*
 * Builds the display title for a browser item: the recycle bin gets a slash before its name, and
 * other items join their account title and path.
 */
using System;
using System.Windows.Data;
using DalmeLio.Browser.Item;

namespace BrowserConverters
{
    internal sealed class ItemTitleConverter : System.Windows.Data.IValueConverter
    {
        public System.Object Convert(System.Object o, System.Type type, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            var vm = (DalmeLio.Browser.Item.BrowserItemViewModel)o;

            if (vm?.ID == "SYS_RECYCLE_BIN")
            {
                return "/" + vm.Name;
            }
            else
            {
                // E.g. title Drive and FullName /docs/a.txt give Drive/docs/a.txt; a null item
                // gives just /.
                return vm?.Account?.Title + "/" + vm?.FullName?.TrimStart('/');
            }
        }
        public System.Object ConvertBack(System.Object o, System.Type type, System.Object parameter, System.Globalization.CultureInfo culture)
            => throw new System.NotImplementedException();
    }
}
