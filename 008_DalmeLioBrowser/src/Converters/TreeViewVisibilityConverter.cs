using NeatView.Converters;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace DalmeLio.Browser.Converters
{
	public class TreeViewVisibilityConverter : MultiValueConverterMarkupExtension<TreeViewVisibilityConverter>
	{
		public TreeViewVisibilityConverter()
		{

		}


		/// <summary>
		/// Missing or non-bool values count as null, so a missing IsActive always collapses.
		/// </summary>
		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var isActive = values.ElementAtOrDefault(0) as bool?;
			var isExpanded = values.ElementAtOrDefault(1) as bool?;
			var isSelected = values.ElementAtOrDefault(2) as bool?;

			// If not active, hide the entire TreeView
			if (isActive != true)
				return Visibility.Collapsed;

			// Hide when pane is expanded AND item is selected
			if (isExpanded == true && isSelected == true)
				return Visibility.Collapsed;

			// In all other cases, show
			return Visibility.Visible;
		}
	}
}
