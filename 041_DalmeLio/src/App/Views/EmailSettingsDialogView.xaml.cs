/*
 * Code-behind that sets the view model as DataContext before loading the dialog's markup.
 */
using System.Windows.Controls;

namespace App.Views
{
    internal partial class EmailSettingsDialogView : UserControl
    {
        public EmailSettingsDialogView(EmailSettingsViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
