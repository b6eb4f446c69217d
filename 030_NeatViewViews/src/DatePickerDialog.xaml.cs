/*
 * Creates a WPF date picker dialog control and binds it to the view model passed to its
 * constructor.
 */
using NeatView.ViewModels;
using System.Windows.Controls;

namespace NeatView.Views
{
    public partial class DatePickerDialog : UserControl
    {
        public DatePickerDialog(DatePickerDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
