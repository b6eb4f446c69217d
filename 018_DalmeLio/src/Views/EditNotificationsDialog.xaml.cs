using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of EditNotificationsDialogViewModel: the named elements its view model uses.
    /// </summary>
    internal partial class EditNotificationsDialog : UserControl
    {
        public EditNotificationsDialog(DalmeLio.ViewModels.Settings.Dialogs.EditNotifications.EditNotificationsDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
