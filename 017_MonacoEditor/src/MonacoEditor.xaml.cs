/*
 * Sets the given view model as DataContext before InitializeComponent builds the markup.
 */
using System.Windows.Controls;

namespace MonacoEditor
{
    public partial class MonacoEditor : UserControl
    {
        public MonacoEditor(AppViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
