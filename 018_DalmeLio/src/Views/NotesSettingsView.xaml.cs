using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of NotesSettingsVm: the named elements its view model uses.
    /// </summary>
    public partial class NotesSettingsView : UserControl
    {
        public NotesSettingsView(DalmeLio.ViewModels.Settings.PowerTools.NotesSettingsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
