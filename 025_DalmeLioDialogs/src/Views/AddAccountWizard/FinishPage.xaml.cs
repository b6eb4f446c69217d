/*
 * Code-behind for the wizard's finish page; it sets the given view model as DataContext, then
 * builds the XAML.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.Dialogs.Views.AddAccountWizard
{
	/// <summary>
	/// Interaction logic for FinishPage.xaml
	/// </summary>
	public partial class FinishPage : UserControl
	{
		public FinishPage(FinishPageViewModel vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
