using System.Windows;
using DalmeLio.Transfers.GUI.ViewModels;

namespace DalmeLio.Transfers.GUI.Views
{
    public partial class TransfersPopupView
    {
        /// <summary>
        /// Hands a row's loaded overlay to its view model, which shows the transfer dialog in it
        /// (and so starts the transfer).
        /// </summary>
        private void RowOverlay_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as TransferPopupItemViewModel)?.LoadedCommand.Execute(e);
        }
    }
}
