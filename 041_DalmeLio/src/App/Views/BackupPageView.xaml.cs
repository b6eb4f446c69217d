/*
 * Code-behind for the backup page. It binds the supplied view model and prepares the rename box
 * for typing whenever it appears.
 */
using System.Windows;
using System.Windows.Controls;
using DalmeLio.ViewModels.Backup;

namespace App.Views
{
    public partial class BackupPageView : UserControl
    {
        public BackupPageView(BackupPageVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        private void RenameTextBox_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the transition to visible matters. Focusing and selecting all lets the user
            // type over the old name at once.
            if ((bool)e.NewValue)
            {
                TextBox textBox = (TextBox)sender;
                textBox.Focus();
                textBox.SelectAll();
            }
        }
    }
}
