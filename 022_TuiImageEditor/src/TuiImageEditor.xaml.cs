/*
 * Code-behind for the editor dialog control: it sets the given view model as data context, then
 * builds the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TuiImageEditor
{
    /// <summary>
    /// TuiImageEditor.xaml の相互作用ロジック
    /// </summary>
    public partial class TuiImageEditor : UserControl
    {
        public TuiImageEditor(AppViewModel viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
