/*
 * Shows the QR-code dialog bound to the supplied view model. The DataContext is assigned before
 * the XAML loads, so the bindings see it from the start.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for QrCodeDialog.xaml
    /// </summary>
    public partial class QrCodeDialog : UserControl
    {
        public QrCodeDialog(QrCodeDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
