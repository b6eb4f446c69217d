using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of RemoveAppLockPasswordDialogViewModel: the named elements its view model uses.
    /// </summary>
    internal partial class RemoveAppLockPasswordDialog : UserControl
    {
        public RemoveAppLockPasswordDialog(DalmeLio.ViewModels.AppLock.RemoveAppLockPasswordDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
