/*
 * Code-behind for the backup behavior settings view; it sets the view model as DataContext before
 * loading the markup.
 */
using System.Windows.Controls;
using DalmeLio.ViewModels.Settings.Backup;

namespace App.Views
{
    public sealed partial class BackupBehaviorSettingsView: UserControl
    {
        public BackupBehaviorSettingsView(BackupBehaviorSettingsVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
