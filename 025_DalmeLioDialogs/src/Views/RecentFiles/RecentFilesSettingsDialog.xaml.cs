/*
 * Shows the recent-files settings page bound to its view model. The constructor is internal, so
 * only code in this assembly can create the view.
 */
using DalmeLio.Dialogs.ViewModels.RecentFiles;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views.RecentFiles
{
    /// <summary>
    /// Interaction logic for RecentFilesSettingsDialog.xaml
    /// </summary>
    public partial class RecentFilesSettingsDialog : UserControl
    {
        internal RecentFilesSettingsDialog(RecentFilesSettingsPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
