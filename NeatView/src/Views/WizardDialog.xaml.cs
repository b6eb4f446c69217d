using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>View of <see cref="WizardDialogViewModel"/>: hosts the wizard's view.</summary>
    public partial class WizardDialog : UserControl
    {
        public WizardDialog(WizardDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
