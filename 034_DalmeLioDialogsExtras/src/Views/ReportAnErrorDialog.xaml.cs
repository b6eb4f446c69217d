/*
 * Dialog view whose constructor sets the given view model as its data context before loading its
 * XAML.
 */
using DalmeLio.Dialogs.Extras.ViewModels;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Extras.Views {
	public partial class ReportAnErrorDialog : UserControl {
		public ReportAnErrorDialog(ReportAnErrorViewModel viewModel) {
			this.DataContext = viewModel;
			this.InitializeComponent();
		}
	}
}
