/*
 * A view bound to the RatingDialogViewModel it is given.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.Extras.ViewModels;

namespace DalmeLio.Dialogs.Extras.Views
{
    public partial class RatingDialog : UserControl
    {
        public RatingDialog(RatingDialogViewModel viewModel)
        {
            // Set before InitializeComponent, so bindings find the view model when they are
            // created.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
