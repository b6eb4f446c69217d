/*
 * Formats a StorageQuota as used and total size, each passed through CommonHelper.FormatSize and
 * joined by " / ". Any other value, including null, gives null.
 */
using System;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Views.Converters;

namespace DalmeLio.Views.Dashboard
{
	public class SpaceTextConverter : ValueConverterMarkupExtension<SpaceTextConverter>
	{
		public SpaceTextConverter() { }

		public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value is StorageQuota entity))
				return null;

			return $"{CommonHelper.FormatSize(entity.UsedSpace)} / {CommonHelper.FormatSize(entity.TotalSpace)}";
		}
	}
}
