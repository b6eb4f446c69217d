using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of LocalAppsSettingsVm: the named elements its view model uses.
    /// </summary>
    internal partial class LocalAppsSettingsView : UserControl
    {
        public LocalAppsSettingsView(DalmeLio.ViewModels.Settings.LocalApps.LocalAppsSettingsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
