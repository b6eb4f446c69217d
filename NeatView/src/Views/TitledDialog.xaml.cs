using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>View of <see cref="TitledDialogViewModel"/>: a title bar over the inner dialog's view.</summary>
    public partial class TitledDialog : UserControl
    {
        public TitledDialog(TitledDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
