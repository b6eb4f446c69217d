/*
 * Code-behind for the WebDAV sign-in page. It takes its view model as DataContext and copies the
 * password box's secure password into it whenever the password changes.
 */
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using System.Windows.Controls;

namespace WebDav
{
    /// <summary>
    /// Interaction logic for AuthPage.xaml
    /// </summary>
    public partial class AuthPage : UserControl
    {
        public AuthPage(AuthPageViewModel vm)
        {
            this.DataContext = vm;
            this.InitializeComponent();
        }

        private AuthPageViewModel GetVM()
        {
            return this.DataContext as AuthPageViewModel;
        }

        /// <summary>
        /// The password box's secure value is not bound, so this handler pushes it to the view
        /// model on each change.
        /// </summary>
        private void PassChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            this.GetVM().SecurePassword = this.PasswordInput.SecurePassword;
        }
    }
}
