/*
 * Sets the given view model as DataContext before InitializeComponent, so the XAML's bindings find
 * it as soon as they are created.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for UnshareDialog.xaml
    /// </summary>
    public partial class UnshareDialog : UserControl
    {
        public UnshareDialog(UnshareDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
