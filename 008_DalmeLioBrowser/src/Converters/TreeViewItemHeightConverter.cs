/*
 * Picks a tree row height from the bound item: 40 for file, parent-directory and account entries,
 * and 32 for any other type or for a value that is not a BrowserItemViewModel.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using NeatView.Converters;
using System;
using System.Globalization;

namespace DalmeLio.Browser.Converters
{
	public class TreeViewItemHeightConverter : ValueConverterMarkupExtension<TreeViewItemHeightConverter>
	{
		public TreeViewItemHeightConverter()
		{

		}

		public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			if (value is not BrowserItemViewModel vm)
				return 32;

			return vm.Type switch
			{
				StorageEntryType.File or StorageEntryType.ParentDirectory or StorageEntryType.Account => 40,
				_ => 32
			};
		}
	}
}
