using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of CreateRenameNoteDialogViewModel: the named elements its view model uses.
    /// </summary>
    internal partial class CreateRenameNoteDialog : UserControl
    {
        public CreateRenameNoteDialog(DalmeLio.ViewModels.Notes.CreateRenameNoteDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
