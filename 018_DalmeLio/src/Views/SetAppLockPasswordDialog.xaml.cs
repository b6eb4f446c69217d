using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of SetAppLockPasswordDialogViewModel: the named elements its view model uses.
    /// </summary>
    internal partial class SetAppLockPasswordDialog : UserControl
    {
        public SetAppLockPasswordDialog(DalmeLio.ViewModels.AppLock.SetAppLockPasswordDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
