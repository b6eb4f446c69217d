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

			// The chart list keeps one quota VM per parent item, so re-evaluating the binding
			// reuses the existing entry.
			var vm = chartVm.StorageInfoViewModels?.FirstOrDefault(a => a.Vm == parentVm);
			if (vm == null)
			{
				vm = new StorageQuotaViewModel(parentVm).BuildUp();
				chartVm.StorageInfoViewModels?.Add(vm);
			}

			return vm;
		}
	}
}
