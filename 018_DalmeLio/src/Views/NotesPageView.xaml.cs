using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of NotesPageViewModel: the named elements its view model uses.
    /// </summary>
    internal partial class NotesPageView : UserControl
    {
        public NotesPageView(DalmeLio.ViewModels.Notes.NotesPageViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
