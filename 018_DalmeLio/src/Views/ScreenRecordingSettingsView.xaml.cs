/*
 * Hosts the screen recording settings markup, bound through the data context to the given view
 * model.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of ScreenRecordingSettingsVm.
    /// </summary>
    public partial class ScreenRecordingSettingsView : UserControl
    {
        public ScreenRecordingSettingsView(DalmeLio.ViewModels.Settings.PowerTools.ScreenRecordingSettingsVm viewModel)
        {
            // Set before the markup loads.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
