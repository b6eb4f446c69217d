/*
 * Reports whether a tree item is the currently selected item by comparing the IDs of the items and
 * of their accounts. On a match it touches the selected item's IsExpanded as a side effect of the
 * conversion.
 */
using DalmeLio.Browser.Item;
using MediatR;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DalmeLio.Browser.Converters
{
	public class TreeViewItemHighlightConverter : IMultiValueConverter
	{
		public TreeViewItemHighlightConverter()
		{

		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				var tvi = values[0] as BrowserItemViewModel;
				var selectedVm = values[1] as BrowserItemViewModel;

				// The null-conditional Account means two items with no account match on ID alone.
				// An account on only one side fails the match.
				var isMatch = tvi != null && 
					selectedVm != null && 
					tvi.ID == selectedVm.ID && 
					tvi.Account?.ID == selectedVm.Account?.ID;

				// Only the root path "/" is really expanded; other matches just re-announce
				// IsExpanded without changing it.
				if (isMatch && selectedVm.FullName == "/")
				{
					// Expand root node to select it anyway
					selectedVm.IsExpanded = true;
				}
				else if (isMatch)
				{
					// just raise IsExpanded
					selectedVm.RaisePropertyChanged("IsExpanded");
				}
				return isMatch;
			}
			catch (Exception)
			{
				// Any exception, for example an array with fewer than two values, yields false
				// instead of breaking the binding.
				return false;
			}
			
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
