/*
 * Markup-extension converter that turns a bound DateTime into display text through
 * Utils.FormatDate.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.Core.Base;
using NeatView.Converters;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.Views.Backup.Converters
{
	public class DateTimeToStringConverter : ValueConverterMarkupExtension<DateTimeToStringConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is DateTime d) { return Utils.FormatDate(d); }
			// Null or any non-DateTime value, such as an unset binding, renders as empty text
			// rather than throwing.
			return string.Empty;
		}
	}
}
