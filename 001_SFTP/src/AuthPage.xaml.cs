using System.Windows.Controls;

namespace SFTP
{
    /// <summary>
    /// Interaction logic for AuthPage.xaml
    /// </summary>
    public partial class AuthPage : UserControl
    {
        public AuthPage(AuthPageViewModel vm)
        {
            // Set before InitializeComponent so bindings first resolve against the view model.
            this.DataContext = vm;
            InitializeComponent();
        }
    }
}
