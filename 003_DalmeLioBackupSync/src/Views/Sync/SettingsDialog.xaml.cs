/*
 * User control whose internal constructor binds the given view model as DataContext before loading
 * its markup.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Sync;

namespace DalmeLio.BackupSync.Views.Sync
{
    public partial class SettingsDialog : UserControl
    {
        internal SettingsDialog(SettingsPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
