/*
 * Code-behind that binds the browser settings view to its view model.
 */
using DalmeLio.ViewModels.Settings;

namespace App.Views
{
    public partial class BrowserSettingsView
    {
        public BrowserSettingsView(BrowserSettingsVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
