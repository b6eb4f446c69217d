/*
 * Code-behind for the service selection page; its view model is set as DataContext before the XAML
 * elements are built.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.Dialogs.Views.AddAccountWizard
{
	/// <summary>
	/// Interaction logic for AccountSelectionPage.xaml
	/// </summary>
	public partial class AccountSelectionPage : UserControl
	{
		public AccountSelectionPage(AccountSelectionPageViewModel vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
