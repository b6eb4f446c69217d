/*
 * Code-behind for the log viewer dialog, which binds its view model before loading the XAML.
 */
using DalmeLio.Dialogs.Extras.ViewModels.LogViewer;

namespace DalmeLio.Dialogs.Extras.Views
{
    public partial class LogViewerDialog
    {
        public LogViewerDialog(LogViewerDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
