/*
 * Shows the paste-image dialog bound to the supplied view model. The DataContext is set before
 * InitializeComponent, so the XAML bindings resolve immediately.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for PasteImageDialog.xaml
    /// </summary>
    public partial class PasteImageDialog : UserControl
    {
        public PasteImageDialog(PasteImageDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
