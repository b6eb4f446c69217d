/*
 * Code-behind for the not-enough-space dialog; the supplied view model becomes DataContext before
 * its XAML is built.
 */
using DalmeLio.Transfers.GUI.ViewModels;
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class NotEnoughSpaceDialog : UserControl
    {

        public NotEnoughSpaceDialog(NotEnoughSpaceDialogViewModel dtx)
        {
            DataContext = dtx;
            InitializeComponent();
        }
    }
}
