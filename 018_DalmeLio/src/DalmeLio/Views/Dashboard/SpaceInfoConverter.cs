using System.Linq;
using DalmeLio.Core.Misc;
using DalmeLio.ViewModels.Dashboard;
using DalmeLio.Views.Converters;

namespace DalmeLio.Views.Dashboard
{
	public class SpaceInfoConverter : MultiValueConverterMarkupExtension<SpaceInfoConverter>
	{
		public SpaceInfoConverter() { }

		/// <summary>
		/// Each browser item gets one view model, which is added to the dashboard list only when
		/// it is not already there.
		/// </summary>
		public override object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var dashboardViewModel = values.ElementAtOrDefault(0) as DashboardViewModel;
			var browserItemViewModel = values.ElementAtOrDefault(1) as DalmeLio.Browser.Item.BrowserItemViewModel;

			// Null is returned when either binding has not yet resolved to the expected type.
			if (dashboardViewModel == null || browserItemViewModel == null)
				return null;

			var resultViewModel = dashboardViewModel.StorageInfoViewModels?.FirstOrDefault(a => a.Vm == browserItemViewModel);
			if (resultViewModel == null)
			{
				resultViewModel = new StorageQuotaViewModel(browserItemViewModel).BuildUp(false);
				dashboardViewModel.StorageInfoViewModels?.Add(resultViewModel);
			}

			return resultViewModel;
		}
	}
}
