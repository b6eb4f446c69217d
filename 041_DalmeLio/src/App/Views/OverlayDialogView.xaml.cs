/*
 * Code-behind that binds the trial expired dialog view model as DataContext, then loads the
 * markup.
 */
using System.Windows.Controls;

namespace App.Views
{
    public sealed partial class OverlayDialogView : UserControl
    {
        public OverlayDialogView(TrialExpiredDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
