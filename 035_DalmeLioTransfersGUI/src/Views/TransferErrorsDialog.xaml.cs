/*
 * Code-behind for the transfer errors dialog; it binds the given view model before
 * InitializeComponent runs.
 */
using DalmeLio.Transfers.GUI.ViewModels;
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class TransferErrorsDialog : UserControl
    {

        public TransferErrorsDialog(TransferErrorDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
