using System.Windows.Controls;

namespace App.Views
{
    internal partial class PasswordDialogView : UserControl
    {
        internal PasswordDialogView(EmailSettingsViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
