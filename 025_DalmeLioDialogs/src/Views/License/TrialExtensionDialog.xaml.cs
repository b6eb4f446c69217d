/*
 * Shows the trial-extension dialog and binds it to the view model it is given. The view model is
 * set before the XAML loads, so bindings find it at once.
 */
using DalmeLio.Dialogs.ViewModels.License;
using System.Windows;
using System.Windows.Controls;

namespace DalmeLio.Dialogs.Views.License
{
    /// <summary>
    /// Interaction logic for TrialExtensionDialog.xaml
    /// </summary>
    public partial class TrialExtensionDialog : UserControl
    {
        public TrialExtensionDialog(TrialExtensionDialogViewModel dx)
        {
            DataContext = dx;
            InitializeComponent();
        }
    }
}
