/*
 * A converter that builds a localized page title, which includes the active page name when one is
 * given.
 */
using System;
using System.Globalization;
using DalmeLio.Core.Localization;
using DalmeLio.Views.Converters;

namespace App.Views
{
    public class LocalizedStringConverter : ValueConverterMarkupExtension<LocalizedStringConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;

            // For a null or empty value, the title is built from a different resource key and gets
            // no argument.
            return !string.IsNullOrEmpty(str)
                ? Loc.Get("MainWindow.PageActiveTitle", str)
                : Loc.Get("MainWindow.PageTitle");
        }
    }
}
