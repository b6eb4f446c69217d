/*
 * Code-behind for the NAS sign-in view; it sets its AuthPageViewModel as DataContext before
 * InitializeComponent, so bindings find it as the XAML loads.
 */
using System.Windows.Controls;
using NeatView.Controls;

namespace NAS
{
    public partial class AuthPage : UserControl
    {
        public AuthPage(AuthPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        private AuthPageViewModel Vm()
        {
            return DataContext as AuthPageViewModel;
        }
    }
}
