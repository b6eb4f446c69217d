/*
 * Shows the quick-share dialog bound to the supplied view model. The DataContext is set before
 * InitializeComponent, so the bindings resolve straight away.
 */
using DalmeLio.Dialogs.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for QuickShareDialog.xaml
    /// </summary>
    public partial class QuickShareDialog : UserControl
    {
        public QuickShareDialog(QuickShareDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
