/*
 * Shows the search dialog bound to the supplied view model. The DataContext is set before the XAML
 * loads, so bindings resolve immediately.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for SearchDialog.xaml
    /// </summary>
    public partial class SearchDialog : UserControl
    {
        public SearchDialog(SearchDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
