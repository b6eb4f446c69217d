/*
 * Shows the storage-selection dialog bound to the supplied view model. The DataContext is assigned
 * before the XAML loads, so bindings resolve from the start.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for SelectStorageDialog.xaml
    /// </summary>
    public partial class SelectStorageDialog : UserControl
    {
        public SelectStorageDialog(SelectStorageDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
