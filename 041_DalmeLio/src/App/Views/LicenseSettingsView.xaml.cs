/*
 * Code-behind for the license settings page, which binds it to its view model.
 */
using System.Windows.Controls;
using DalmeLio.ViewModels.Settings;

namespace App.Views
{
    public partial class LicenseSettingsView : UserControl
    {
        public LicenseSettingsView(LicenseSettingsVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
