/*
 * Code-behind for the folder error dialog; the supplied view model becomes DataContext before
 * InitializeComponent runs.
 */
using DalmeLio.Transfers.GUI.ViewModels;
using NeatView.Controls;
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class FolderErrorDialog : UserControl
    {

        public FolderErrorDialog(FolderErrorDialogViewModel dtx)
        {
            DataContext = dtx;
            InitializeComponent();
        }
    }
}
