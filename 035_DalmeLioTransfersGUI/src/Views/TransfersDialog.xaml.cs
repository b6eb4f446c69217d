/*
 * Code-behind for the transfers dialog; it binds the given view model before InitializeComponent
 * runs.
 */
using DalmeLio.Transfers.GUI.ViewModels;
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class TransfersDialog : UserControl
    {

        public TransfersDialog(TransferDialogViewModel dtx)
        {
            DataContext = dtx;
            InitializeComponent();
        }
    }
}
