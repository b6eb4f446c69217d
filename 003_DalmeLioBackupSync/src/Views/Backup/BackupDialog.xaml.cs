/*
 * Backup dialog view bound to the given view model; it also focuses the search box and selects its
 * text each time the box appears.
 */
using System.Windows.Controls;
using NeatView.Controls;
using DalmeLio.BackupSync.ViewModels.Backup;
using System.Windows;

namespace DalmeLio.BackupSync.Views.Backup
{
	internal partial class BackupDialog : UserControl
	{
		internal BackupDialog(BackupDialogVm vm)
		{
			DataContext = vm;
			InitializeComponent();
		}

		private void SearchTextBox_IsVisibleChanged(
			object sender, DependencyPropertyChangedEventArgs e)
		{
			// The event also fires when the box is hidden, and focus should only move when it
			// becomes visible.
			if (!(bool)e.NewValue) { return; }
			var tb = (TextBox)sender;
			tb.Focus();
			tb.SelectAll();
		}
	}
}
