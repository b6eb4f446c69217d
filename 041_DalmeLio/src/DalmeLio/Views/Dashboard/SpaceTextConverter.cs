/*
 * Formats a storage quota as used over total space, each formatted by CommonHelper.FormatSize and
 * joined by a slash. A value that is not a StorageQuota gives null.
 */
using System;
using System.Globalization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Views.Converters;

namespace DalmeLio.Views.Dashboard
{
	public class SpaceTextConverter : ValueConverterMarkupExtension<SpaceTextConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var storageQuota = value as StorageQuota;
			if (storageQuota == null)
			{
				return null;
			}

			return $"{CommonHelper.FormatSize(storageQuota.UsedSpace)}/{CommonHelper.FormatSize(storageQuota.TotalSpace)}";
		}
	}
}
