using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>View of <see cref="BusyDialogViewModel"/>: a spinner with the text under it.</summary>
    public partial class BusyDialog : UserControl
    {
        public BusyDialog(BusyDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
