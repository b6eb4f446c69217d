/*
 * Shows the remove-items dialog bound to the supplied view model. The DataContext is set before
 * the XAML loads, so bindings resolve immediately.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for RemoveItemsDialog.xaml
    /// </summary>
    public partial class RemoveItemsDialog : UserControl
    {
        public RemoveItemsDialog(RemoveItemsDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
