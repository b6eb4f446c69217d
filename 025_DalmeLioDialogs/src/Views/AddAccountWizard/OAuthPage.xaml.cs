/*
 * Code-behind for the OAuth page of the add-account wizard, which binds to the supplied page view
 * model.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.Dialogs.Views.AddAccountWizard
{
    /// <summary>
    /// Логика взаимодействия для OAuthPage.xaml
    /// </summary>
    public partial class OAuthPage : UserControl
    {
        public OAuthPage(AuthorizeOAuthAccountPageViewModel dtx)
        {
            // Set before InitializeComponent, so the view model is present when the XAML loads.
            DataContext = dtx;
            InitializeComponent();
        }
    }
}
