using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of EmailSettingsVm: the named elements its view model uses.
    /// </summary>
    internal partial class EmailSettingsView : UserControl
    {
        public EmailSettingsView(DalmeLio.ViewModels.Settings.Email.EmailSettingsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
