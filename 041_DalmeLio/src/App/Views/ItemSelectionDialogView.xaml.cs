/*
 * Code-behind that binds the item selection dialog view model as DataContext before loading the
 * markup.
 */
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class ItemSelectionDialogView : UserControl
    {
        public ItemSelectionDialogView(ItemSelectionDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
