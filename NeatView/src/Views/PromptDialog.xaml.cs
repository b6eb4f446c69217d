using System.Windows;
using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>View of <see cref="PromptDialogViewModel"/>: a header, the text box and OK/Cancel.</summary>
    public partial class PromptDialog : UserControl
    {
        public PromptDialog(PromptDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            InputBox.Focus();
            InputBox.SelectAll();
        }
    }
}
