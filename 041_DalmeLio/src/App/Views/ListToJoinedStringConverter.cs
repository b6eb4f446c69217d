/*
 * A markup-extension converter that joins a list of strings with bullet separators for display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalmeLio.Views.Converters;

namespace App.Views
{
    public class ListToJoinedStringConverter : ValueConverterMarkupExtension<ListToJoinedStringConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a List<string> is recognised. Null, other collection types and empty lists all
            // show a dash.
            var list = value as List<string>;

            if (list != null && list.Any())
                return string.Join(" • ", list);

            return "—";
        }
    }
}
