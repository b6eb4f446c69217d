/*
 * Turns a bound DateTime into display text for folder notification views through the shared
 * Utils.FormatDate helper.
 */
using DalmeLio.Core.Base;
using NeatView.Converters;
using System;
using System.Globalization;

namespace DalmeLio.BackupSync.Views.FolderNotifications.Converters
{
    public class FolderNotificationDateTimeToStringConverter : ValueConverterMarkupExtension<FolderNotificationDateTimeToStringConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-DateTime value, such as an unset binding, gives an empty string rather
            // than an error.
            if (value is DateTime dateTime)
            {
                return Utils.FormatDate(dateTime);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
