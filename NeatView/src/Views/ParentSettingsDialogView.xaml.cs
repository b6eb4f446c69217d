using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>View of <see cref="ParentSettingsDialogViewModel"/>: its pages one under the other.</summary>
    public partial class ParentSettingsDialogView : UserControl
    {
        public ParentSettingsDialogView(ParentSettingsDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
