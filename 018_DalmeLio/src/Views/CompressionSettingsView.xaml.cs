/*
 * Binds its markup to a compression settings view model supplied by the caller.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of CompressionSettingsVm.
    /// </summary>
    public partial class CompressionSettingsView : UserControl
    {
        public CompressionSettingsView(DalmeLio.ViewModels.Settings.CompressionSettingsVm viewModel)
        {
            // Assigned first, so the bindings that InitializeComponent creates find it.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
