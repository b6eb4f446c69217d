/*
 * Code-behind for the OAuth authorization page; the given view model is assigned as DataContext
 * before InitializeComponent builds the XAML.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.Dialogs.Views.AddAccountWizard
{
	/// <summary>
	/// Interaction logic for AuthorizeOAuthAccountPage.xaml
	/// </summary>
	public partial class AuthorizeOAuthAccountPage : UserControl
	{
		public AuthorizeOAuthAccountPage(AuthorizeOAuthAccountPageViewModel vm)
		{
			DataContext = vm;
			InitializeComponent();
		}
	}
}
