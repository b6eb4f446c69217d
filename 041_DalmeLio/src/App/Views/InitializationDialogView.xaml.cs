/*
 * Code-behind that binds the initialization dialog view model, loads the markup, and then passes
 * the finished control back to the view model.
 */
using System.Windows.Controls;
using DalmeLio.ViewModels;

namespace App.Views
{
    public sealed partial class InitializationDialogView: UserControl
    {
        public InitializationDialogView(InitializationDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            vm.RaiseInitDialogCallback(this);
        }
    }
}
