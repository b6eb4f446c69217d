/*
 * Builds the localized failed-files button label, passing the bound count to the lookup as an
 * argument.
 */
using System;
using System.Globalization;
using DalmeLio.Core.Localization;
using NeatView.Converters;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class FailedFilesButtonNameConverter : ValueConverterMarkupExtension<FailedFilesButtonNameConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = value as int?;
            // A null or non-int value is passed as 0.
            return Loc.Get("FailedFiles_Button", number ?? 0);
        }
    }
}
