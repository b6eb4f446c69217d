/*
 * User control that binds the given view model as DataContext and, through a visibility handler,
 * puts keyboard focus in the search box each time it appears.
 */
using System.Windows;
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferDialog : UserControl
    {
        internal ScheduledTransferDialog(ScheduledTransferDialogVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// The sender must be a TextBox; hiding it does nothing, while showing it focuses it and
        /// selects all text so the next keystroke replaces earlier search text.
        /// </summary>
        private void SearchTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false) return;
            var searchTextBox = (TextBox)sender;
            searchTextBox.Focus();
            searchTextBox.SelectAll();
        }
    }
}
