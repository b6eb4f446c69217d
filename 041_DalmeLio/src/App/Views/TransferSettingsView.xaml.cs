using System.Windows.Controls;
using DalmeLio.ViewModels.Settings;

namespace App.Views
{
    public partial class TransferSettingsView : UserControl
    {
        public TransferSettingsView(TransferSettingsVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
