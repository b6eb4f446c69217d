using System.Windows.Controls;

namespace App.Views
{
    internal partial class PasswordDialogView : UserControl
    {
        public PasswordDialogView(EmailSettingsViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
