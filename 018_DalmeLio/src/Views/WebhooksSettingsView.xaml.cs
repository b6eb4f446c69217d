using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of WebhooksSettingsVm: the named elements its view model uses.
    /// </summary>
    internal partial class WebhooksSettingsView : UserControl
    {
        public WebhooksSettingsView(DalmeLio.ViewModels.Settings.Webhooks.WebhooksSettingsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
