/*
 * Code-behind for the active-transfers warning dialog; it binds the given view model before the
 * XAML is built.
 */
using DalmeLio.Transfers.GUI.ViewModels;
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class ActiveTransfersWarningDialog : UserControl
    {

        public ActiveTransfersWarningDialog(ActiveTransferWarningDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
