using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of TelegramSettingsVm: the named elements its view model uses.
    /// </summary>
    internal partial class TelegramSettingsView : UserControl
    {
        public TelegramSettingsView(DalmeLio.ViewModels.Settings.TelegramSettingsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
