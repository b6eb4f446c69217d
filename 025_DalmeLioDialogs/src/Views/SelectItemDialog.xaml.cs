/*
 * Shows the select-item dialog bound to the supplied view model. The DataContext is set before
 * InitializeComponent, so bindings resolve at once.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for SelectItemDialog.xaml
    /// </summary>
    public partial class SelectItemDialog : UserControl
    {
        public SelectItemDialog(SelectItemDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
