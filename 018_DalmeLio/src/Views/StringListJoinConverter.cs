/*
 * Joins a non-empty list of strings with a looked-up separator; an empty list, null or any other
 * type gives a looked-up fallback string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using DalmeLio.Views.Converters;

namespace Views;

public sealed class StringListJoinConverter : ValueConverterMarkupExtension<StringListJoinConverter>
{
    #region public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only List<string> matches; arrays or other collections fall through to the fallback.
        if (value is List<string> errors && errors.Any())
        {
            return string.Join(StringTable.Lookup(-1905527563), errors);
        }

        return StringTable.Lookup(-1905631967);
    }

    #endregion
}
