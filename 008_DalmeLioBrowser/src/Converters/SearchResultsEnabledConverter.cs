/*
 * Maps a bound value to an enabled flag: false when the value is a SearchResultsFolderViewModel,
 * true for anything else, null included.
 */
using System;
using System.Globalization;
using DalmeLio.Browser.Item;
using NeatView.Converters;

namespace DalmeLio.Browser.Converters
{
    public class SearchResultsEnabledConverter : ValueConverterMarkupExtension<SearchResultsEnabledConverter>
    {
        public SearchResultsEnabledConverter()
        {
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is SearchResultsFolderViewModel);
        }
    }
}
