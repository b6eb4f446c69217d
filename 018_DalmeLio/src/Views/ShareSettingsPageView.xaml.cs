using System.Windows.Controls;

namespace DalmeLio.Views.Settings
{
    /// <summary>
    /// The view of ShareSettingsPageViewModel: the named elements its view model uses.
    /// </summary>
    public partial class ShareSettingsPageView : UserControl
    {
        public ShareSettingsPageView(DalmeLio.ViewModels.Settings.ShareSettingsPageViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
