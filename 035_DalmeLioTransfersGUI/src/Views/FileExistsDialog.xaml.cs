/*
 * Code-behind for the file-exists dialog; the passed view model becomes DataContext before
 * InitializeComponent builds the XAML.
 */
using DalmeLio.Transfers.GUI.ViewModels;
using NeatView.Controls;
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class FileExistsDialog : UserControl
    {
        public FileExistsDialog(FileExistsDialogViewModel dtx)
        {
            DataContext = dtx;
            InitializeComponent();
        }
    }
}
