using System;
using System.Globalization;
using System.Linq;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Misc;
using DalmeLio.Views.Converters;

namespace DalmeLio.Views.Dashboard
{
	public class SpaceInfoConverter : MultiValueConverterMarkupExtension<SpaceInfoConverter>
	{
		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Missing or wrongly typed values return null rather than throwing.
			var chartVm = values.ElementAtOrDefault(0) as CloudAccountsDialogViewModel;
			var parentVm = values.ElementAtOrDefault(1) as BrowserItemViewModel;

			if (chartVm == null || parentVm == null)
			{
				return null;
			}

			// Each conversion creates and registers a new quota VM, so re-evaluating the binding
			// adds another entry to the chart list.
			var vm = new StorageQuotaViewModel(parentVm).BuildUp();

			chartVm.StorageInfoViewModels?.Add(vm);

			return vm;
		}
	}
}
