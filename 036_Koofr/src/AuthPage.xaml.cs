/*
 * Wizard page showing the Koofr sign-in fields bound to the given view model, passing each
 * password-box change into the view model's SecurePassword.
 */
using System.Windows;
using System.Windows.Controls;

namespace Koofr
{
    /// <summary>
    /// Sign-in page of the add-account wizard for Koofr (AuthPageViewModel).
    /// </summary>
    public partial class AuthPage : UserControl
    {
        public AuthPage(AuthPageViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }

        private AuthPageViewModel ViewModel
        {
            get { return this.DataContext as AuthPageViewModel; }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox offers no bindable password, so this handler carries each change to
            // the view model.
            ViewModel.SecurePassword = PasswordInput.SecurePassword;
        }
    }
}
