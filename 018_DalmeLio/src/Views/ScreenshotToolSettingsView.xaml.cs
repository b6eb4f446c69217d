/*
 * Hosts the screenshot tool settings markup, whose bindings read the view model passed to the
 * constructor.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of ScreenshotToolSettingsVm.
    /// </summary>
    public partial class ScreenshotToolSettingsView : UserControl
    {
        public ScreenshotToolSettingsView(DalmeLio.ViewModels.Settings.PowerTools.ScreenshotToolSettingsVm viewModel)
        {
            // Assigned before InitializeComponent builds the elements.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
