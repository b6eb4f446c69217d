/*
 * Code-behind for the command-line builder dialog, bound to its view model before
 * InitializeComponent runs.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
	public partial class CliCommandBuilderDialog : UserControl
	{
		public CliCommandBuilderDialog(CliCommandBuilderDialogViewModel viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();
		}
	}
}
