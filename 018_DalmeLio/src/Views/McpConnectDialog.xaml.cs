using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of McpConnectDialogViewModel: the named elements its view model uses.
    /// </summary>
    public partial class McpConnectDialog : UserControl
    {
        public McpConnectDialog(DalmeLio.ViewModels.Mcp.McpConnectDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
