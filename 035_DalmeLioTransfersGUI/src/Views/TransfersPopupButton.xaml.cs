/*
 * Code-behind for the popup button; it sets no DataContext, so its bindings use the inherited one.
 */
using System.Windows.Controls;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class TransfersPopupButton : UserControl
    {

        public TransfersPopupButton()
        {
            InitializeComponent();
        }
    }
}
