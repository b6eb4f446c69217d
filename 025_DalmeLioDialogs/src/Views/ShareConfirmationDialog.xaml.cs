/*
 * Shows the share-confirmation dialog bound to the supplied view model. The DataContext is set
 * before InitializeComponent, so the XAML bindings find it straight away.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for ShareConfirmationDialog.xaml
    /// </summary>
    public partial class ShareConfirmationDialog : UserControl
    {
        public ShareConfirmationDialog(ShareConfirmationDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
