/*
 * User control that takes its wizard page view model in an internal constructor and sets it as
 * DataContext before InitializeComponent.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Sync.Wizard;

namespace DalmeLio.BackupSync.Views.Sync.Wizard
{
    internal partial class SelectSourceTargetFoldersDialog : UserControl
    {
        internal SelectSourceTargetFoldersDialog(SelectSourceTargetFoldersWizardPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
