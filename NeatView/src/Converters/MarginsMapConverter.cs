using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using NeatView.ViewModels;

namespace NeatView.Converters
{
    /// <summary>
    /// The margin of a settings tab header: values[0] is the tab's dialog, values[1] the
    /// SettingsPageViewModel.MarginsMap. No entry gives no margin.
    /// </summary>
    public class MarginsMapConverter : MultiValueConverterMarkupExtension<MarginsMapConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length > 1
                && values[0] is DialogViewModel dialog
                && values[1] is IReadOnlyDictionary<DialogViewModel, Thickness> map
                && map.TryGetValue(dialog, out var margin))
            {
                return margin;
            }
            return new Thickness(0);
        }
    }
}
