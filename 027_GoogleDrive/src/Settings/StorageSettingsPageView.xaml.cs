/*
 * Code-behind that sets the view model as data context, then builds the XAML layout.
 */
using System.Windows.Controls;

namespace GoogleDrive.Settings
{
	public partial class StorageSettingsPageView : UserControl
	{
		public StorageSettingsPageView(StorageSettingsPage viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();
		}
	}
}
