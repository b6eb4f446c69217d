/*
 * Formats a localized warning title around the bound value, for use as a XAML value converter.
 */
using System;
using System.Globalization;
using DalmeLio.Core.Localization;
using NeatView.Converters;

using static DalmeLio.Dialogs.Misc.StringIds;

namespace DalmeLio.Dialogs.ViewModels.Wizards.AddAccount.Converters
{
    public class WarningMessageTitleConverter : ValueConverterMarkupExtension<WarningMessageTitleConverter>
    {
        /// <summary>
        /// Ignores the target type, parameter and culture; the bound value becomes the format
        /// argument.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Loc.Get(_32001, value);
        }
    }
}
