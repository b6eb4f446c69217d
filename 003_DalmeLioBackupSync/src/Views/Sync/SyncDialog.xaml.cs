using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.Sync;

namespace DalmeLio.BackupSync.Views.Sync
{
    internal partial class SyncDialog : UserControl
    {
        internal SyncDialog(DialogViewModel vm)
        {
            // The view model is set before the XAML loads, so the list binds to it at once.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
