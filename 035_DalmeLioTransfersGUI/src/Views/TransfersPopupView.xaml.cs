/*
 * Code-behind for the popup view; TransfersPopupViewModel creates it and sets itself as
 * DataContext.
 */
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class TransfersPopupView : UserControl
    {
        public TransfersPopupView()
        {
            InitializeComponent();
        }
    }
}
