/*
 * Wires the encryption settings markup to a caller-supplied view model through its data context.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of EncryptionSettingsVm.
    /// </summary>
    public partial class EncryptionSettingsView : UserControl
    {
        public EncryptionSettingsView(DalmeLio.ViewModels.Settings.EncryptionSettingsVm viewModel)
        {
            // Set ahead of InitializeComponent so the bindings see it.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
