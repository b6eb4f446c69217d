using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of BrowserSettingsVm: the named elements its view model uses.
    /// </summary>
    public partial class BrowserSettingsView : UserControl
    {
        public BrowserSettingsView(DalmeLio.ViewModels.Settings.BrowserSettingsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
