/*
 * Code-behind for the batch rename dialog, bound to its view model before InitializeComponent
 * runs.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
	public partial class BatchRenameDialog : UserControl
	{
		public BatchRenameDialog(BatchRenameDialogViewModel viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();
		}
	}
}
