using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of WindowsIntegrationSettingsVm: the named elements its view model uses.
    /// </summary>
    public partial class WindowsIntegrationSettingsView : UserControl
    {
        public WindowsIntegrationSettingsView(DalmeLio.ViewModels.Settings.WindowsIntegrationSettingsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
