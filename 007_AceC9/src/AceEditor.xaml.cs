/*
 * Hosts the editor view and binds it to the view model passed in.
 */
using DalmeLio.Apps.ViewModels;
using System.Windows.Controls;

namespace AceC9
{
    /// <summary>
    /// Interaction logic for AceEditor.xaml
    /// </summary>
    public partial class AceEditor : UserControl
    {
        public AceEditor(AppViewModel viewModel)
        {
            // Set before InitializeComponent, so bindings made by the XAML already see the view
            // model.
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
