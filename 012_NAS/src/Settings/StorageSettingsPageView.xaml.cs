/*
 * View for the storage settings page; the view model is set as DataContext before
 * InitializeComponent so bindings resolve on load.
 */
using System.Windows.Controls;
using NAS.Settings;

namespace NAS.Settings
{
    public partial class StorageSettingsPageView : UserControl
    {
        public StorageSettingsPageView(StorageSettingsPage viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
