/*
 * Binds the no-account dialog's XAML to the given view model, which is set as DataContext before
 * the XAML loads.
 */
using System.Windows.Controls;
using DalmeLio.Apps.ViewModels;

namespace DalmeLio.Apps.Views
{
    public partial class NoRequiredAccountDialog : UserControl
    {
        public NoRequiredAccountDialog(NoRequiredAccountDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
