using System.Windows.Controls;
using ZipViewer.ViewModels;

namespace ZipViewer.Views
{
    /// <summary>
    /// Unzip progress, and the password prompt for a protected archive.
    /// </summary>
    public partial class UnzipDialog : UserControl
    {
        public UnzipDialog(UnzipDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
