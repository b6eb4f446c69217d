/*
 * Shows the share dialog bound to the supplied view model. The DataContext is set before the XAML
 * loads, so bindings resolve at once.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for ShareDialog.xaml
    /// </summary>
    public partial class ShareDialog : UserControl
    {
        public ShareDialog(ShareDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
