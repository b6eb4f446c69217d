using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of McpSettingsVm: the named elements its view model uses.
    /// </summary>
    public partial class McpSettingsView : UserControl
    {
        public McpSettingsView(DalmeLio.ViewModels.Settings.McpSettingsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
