/*
 * Code-behind that binds this overlay dialog view to its TelegramSettingsPage model.
 */
using System.Windows.Controls;

namespace App.Views
{
    internal partial class OverlayDialogView2 : UserControl
    {
        internal OverlayDialogView2(TelegramSettingsPage vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
