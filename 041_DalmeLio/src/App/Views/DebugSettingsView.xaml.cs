/*
 * Code-behind for the debug settings page, which binds it to its view model.
 */
using System.Windows.Controls;
using DalmeLio.ViewModels.Settings;

namespace App.Views
{
    public partial class DebugSettingsView : UserControl
    {
        public DebugSettingsView(DebugSettingsVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
