using System.Windows.Controls;
using ZipViewer.ViewModels;

namespace ZipViewer.Views
{
    /// <summary>
    /// The archive window: the browser over the archive's index (gn) with its messages on top (go).
    /// </summary>
    public partial class ZipViewerDialog : UserControl
    {
        public ZipViewerDialog(ZipViewerDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
