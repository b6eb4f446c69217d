/*
 * Code-behind for the files compare dialog; it binds the given view model before its XAML is
 * loaded.
 */
using DalmeLio.Transfers.GUI.ViewModels;
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class FilesCompareDialog : UserControl
    {
        public FilesCompareDialog(FilesCompareDialogViewModel dtx)
        {
            DataContext = dtx;
            InitializeComponent();
        }
    }
}
