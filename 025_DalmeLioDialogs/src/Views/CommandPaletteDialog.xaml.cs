/*
 * Code-behind for the command palette dialog, bound to its view model before InitializeComponent
 * runs.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
	public partial class CommandPaletteDialog : UserControl
	{
		public CommandPaletteDialog(CommandPaletteViewModel viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();
		}
	}
}
