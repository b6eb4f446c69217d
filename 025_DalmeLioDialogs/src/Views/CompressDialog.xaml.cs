/*
 * Code-behind for the compression dialog; its view model becomes DataContext before
 * InitializeComponent runs.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
	/// <summary>
	/// Interaction logic for CompressDialog.xaml
	/// </summary>
	public partial class CompressDialog : UserControl
	{
		public CompressDialog(CompressionDialogVm dx)
		{
			DataContext = dx;
			InitializeComponent();
		}
	}
}
