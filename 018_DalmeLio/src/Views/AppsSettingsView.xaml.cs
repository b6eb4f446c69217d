/*
 * Code-behind that binds the markup to the view model passed in.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of AppsSettingsVm.
    /// </summary>
    public partial class AppsSettingsView : UserControl
    {
        public AppsSettingsView(DalmeLio.ViewModels.Settings.AppsSettingsVm viewModel)
        {
            // Assigned before InitializeComponent, so bindings resolve from the start.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
