/*
 * Keeps the list of transfer entries shown in the transfers popup, the count shown on the popup
 * button, and whether the popup is open. Setting IsOpen drives ShowPopup, which builds the popup
 * view on first use, places it on the shared popup overlay and toggles its visibility. Entries
 * arrive through AddNew and leave through Remove, and both recompute the count from Items.
 */
using DalmeLio.Transfers.GUI.Views;
using DalmeLio.Transfers.Services;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.Views;
using System.Collections.ObjectModel;
using System.Windows;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    public class TransfersPopupViewModel : ViewModelBase
    {
        private int _ActiveTransfersAmount;
        private bool _IsOpen;
        private TransfersPopupView _Popup;
        private ITransferService _TransferService;
        private ObservableCollection<TransferPopupItemViewModel> _Items;

        public TransfersPopupViewModel()
        {
            Items = new ObservableCollection<TransferPopupItemViewModel>();
        }

        #region Properties

        public ITransferService TransferService
        {
            get { return _TransferService; }
            set { _TransferService = value; }
        }

        public ObservableCollection<TransferPopupItemViewModel> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }

        public bool HasActiveTransfers => ActiveTransfersAmount > 0;

        /// <summary>
        /// Example: going from 0 to 1 raises ActiveTransfersAmount and HasActiveTransfers, which
        /// turns true; assigning the same value raises nothing.
        /// </summary>
        public int ActiveTransfersAmount
        {
            get { return _ActiveTransfersAmount; }
            private set
            {
                if (value == _ActiveTransfersAmount)
                {
                    return;
                }
                _ActiveTransfersAmount = value;
                RaisePropertyChanged(nameof(ActiveTransfersAmount));
                RaisePropertyChanged(() => HasActiveTransfers);
            }
        }

        public bool IsOpen
        {
            get { return _IsOpen; }
            // Because of the equality guard, ShowPopup runs only on a real change, so setting the
            // same value again neither re-shows nor re-hides the popup.
            set
            {
                if (value == _IsOpen)
                {
                    return;
                }
                _IsOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
                ShowPopup();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the overlay's ClosedAll event. When the element passed is this popup, it stays
        /// open; for any other element IsOpen becomes false, which hides it through ShowPopup.
        /// </summary>
        void ClosedAll(object sender, UIElement e)
        {
            if (e == _Popup)
            {
                return;
            }
            IsOpen = false;
        }

        void ShowPopup()
        {
            PopupOverlay overlay = PopupService.GetOverlay();

            // The view is built once and kept. Subscribing to ClosedAll inside this branch
            // attaches the handler only once. The view starts Collapsed and binds to this view
            // model.
            if (_Popup == null)
            {
                _Popup = new TransfersPopupView
                {
                    Visibility = Visibility.Collapsed,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 20, 200, 0),
                    DataContext = this
                };

                overlay.Add(_Popup);

                PopupService.GetOverlay().ClosedAll += ClosedAll;
            }

            if (IsOpen)
            {
                // HideAll receives this popup as its argument before the popup is made visible.
                overlay.HideAll(_Popup);
                _Popup.Visibility = Visibility.Visible;
                overlay.ShowClosingBorder();                
            }
            else
            {
                // The closed state uses Hidden rather than Collapsed, so the view keeps its layout
                // space on the overlay.
                _Popup.Visibility = Visibility.Hidden;
                overlay.HideClosingBorder();
            }
        }

        /// <summary>
        /// Removing an item that is not in the list leaves Items unchanged, so the recomputed count
        /// also stays the same.
        /// </summary>
        public void Remove(TransferPopupItemViewModel vm)
        {
            Items.Remove(vm);
            ActiveTransfersAmount = Items.Count;
        }

        public void AddNew(TransferDialogViewModel vm)
        {
            // Creating the entry and changing the collection both go through GuiUtils.Invoke, the
            // same way entries remove themselves when Closed fires.
            GuiUtils.Invoke(() =>
            {
                var x = new TransferPopupItemViewModel(vm, this);

                Items.Add(x);
                // The popup button shows how many transfers are listed.
                ActiveTransfersAmount = Items.Count;
            });
        }

        #endregion
    }
}
