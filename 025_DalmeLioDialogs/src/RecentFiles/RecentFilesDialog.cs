/*
 * Hosts the recent-files view, setting its view model as DataContext before InitializeComponent
 * loads the markup.
 */
using System.Windows.Controls;

namespace RecentFiles
{
    internal sealed partial class RecentFilesDialog : UserControl
    {
        internal RecentFilesDialog(DalmeLio.Dialogs.ViewModels.RecentFiles.RecentFilesDialogViewModel vm)
        {
            this.DataContext = vm;
            this.InitializeComponent();
        }
    }
}
