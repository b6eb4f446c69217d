/*
 * Decides whether a search-result entry is enabled from two bound values, the item view model and
 * a searching flag. It returns false while a search runs and for drive or parent-directory
 * entries.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace DalmeLio.Browser.Converters
{
	public class SearchResultsEnabledMultiConverter : IMultiValueConverter
	{
		public SearchResultsEnabledMultiConverter()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Expect values: [BrowserItemViewModel, bool IsSearching]
			if (values.Length >= 2 && values[0] is BrowserItemViewModel vm && values[1] is bool isSearching)
			{
				// A running search disables every entry, whatever its type.
				if (isSearching)
					return false;
				
				// Check if item is a drive or parent directory
				if (vm.Type == StorageEntryType.Drive || vm.Type == StorageEntryType.ParentDirectory)
					return false;
				
				return true;
			}
			
			// Reached when there are fewer than two values or either has another type, so the
			// entry stays disabled.
			return false;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
