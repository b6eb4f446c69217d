using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>View of <see cref="TextMessageDialogViewModel"/>: the text and its buttons.</summary>
    public partial class TextMessageDialog : UserControl
    {
        public TextMessageDialog(TextMessageDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
