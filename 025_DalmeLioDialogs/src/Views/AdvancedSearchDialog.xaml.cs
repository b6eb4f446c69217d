/*
 * Code-behind for the advanced search dialog; the view model becomes DataContext before
 * InitializeComponent builds the XAML.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
	/// <summary>
	/// Interaction logic for AdvancedSearchDialog.xaml
	/// </summary>
	public partial class AdvancedSearchDialog : UserControl
	{
		public AdvancedSearchDialog(AdvancedSearchDialogViewModel dx)
		{
			DataContext = dx;
			InitializeComponent();
		}
	}
}
