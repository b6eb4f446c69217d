/*
 * A view bound to the ReportBugDialogViewModel it is given.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.Extras.ViewModels;

namespace DalmeLio.Dialogs.Extras.Views
{
    public partial class ReportBugDialog : UserControl
    {
        public ReportBugDialog(ReportBugDialogViewModel viewModel)
        {
            // Assigned before InitializeComponent, so the XAML's bindings find the view model as
            // soon as they are created.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
