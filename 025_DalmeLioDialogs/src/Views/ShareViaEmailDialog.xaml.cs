/*
 * Shows the share-via-email dialog bound to the supplied view model. The DataContext is assigned
 * before InitializeComponent, so bindings resolve immediately.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for ShareViaEmailDialog.xaml
    /// </summary>
    public partial class ShareViaEmailDialog : UserControl
    {
        public ShareViaEmailDialog(ShareViaEmailDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
