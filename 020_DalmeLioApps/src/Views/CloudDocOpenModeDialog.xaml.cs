/*
 * Binds the open-mode dialog's XAML to the given view model, which is set as DataContext before
 * the XAML loads.
 */
using System.Windows.Controls;
using DalmeLio.Apps.ViewModels;

namespace DalmeLio.Apps.Views
{
    public partial class CloudDocOpenModeDialog : UserControl
    {
        public CloudDocOpenModeDialog(CloudDocOpenModeDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
