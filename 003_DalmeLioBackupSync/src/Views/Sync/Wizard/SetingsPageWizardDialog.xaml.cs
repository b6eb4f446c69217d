/*
 * User control whose internal constructor sets the passed wizard view model as DataContext, then
 * loads the markup that binds to it.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Sync.Wizard;

namespace DalmeLio.BackupSync.Views.Sync.Wizard
{
    internal partial class SetingsPageWizardDialog : UserControl
    {
        internal SetingsPageWizardDialog(SettingsPageWizardViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
