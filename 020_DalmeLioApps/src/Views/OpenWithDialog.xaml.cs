using System.Windows;
using System.Windows.Controls;
using DalmeLio.Apps.ViewModels;

namespace DalmeLio.Apps.Views
{
    public partial class OpenWithDialog : UserControl
    {
        public OpenWithDialog(OpenWithDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            // The remember option is fixed when the dialog is made, so it is hidden once here.
            if (vm.HideRememberOption)
                RememberCheckBox.Visibility = Visibility.Collapsed;
        }
    }
}
