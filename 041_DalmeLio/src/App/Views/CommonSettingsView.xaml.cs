/*
 * Code-behind for the common settings page, which binds it to its view model.
 */
using System.Windows.Controls;
using DalmeLio.ViewModels.Settings;

namespace App.Views
{
    public partial class CommonSettingsView : UserControl
    {
        public CommonSettingsView(CommonSettingsVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
