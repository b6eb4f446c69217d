/*
 * Wraps one transfer dialog view model as an entry in the transfers popup. It passes the open,
 * show-in-folder and close commands on to that dialog and tracks whether the transfer finished
 * successfully. The constructor subscribes to the dialog's Finished and Closed events. When Closed
 * fires, both handlers are detached and the entry removes itself from the parent list, which
 * creates entries in AddNew and drops them in Remove.
 */
using DalmeLio.Transfers.Transfers;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using System;
using System.Windows;
using System.Windows.Input;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    public class TransferPopupItemViewModel : ViewModelBase
    {
        private readonly TransferDialogViewModel _TransferViewModel;
        private readonly TransfersPopupViewModel _Parent;
        private bool _TransferSuccessfullyFinished;
        private bool _IsSingleFile;

        /// <summary>
        /// IsSingleFileTransfer is read only once here, so later changes on the dialog are not
        /// reflected, and IsSingleFile raises no change notification.
        /// </summary>
        public TransferPopupItemViewModel(TransferDialogViewModel dx, TransfersPopupViewModel parent)
        {
            _TransferViewModel = dx;
            _TransferViewModel.Finished += TransferViewModelOnFinished;
            _TransferViewModel.Closed += TransferViewModelOnClosed;
            IsSingleFile = _TransferViewModel.IsSingleFileTransfer;

            _Parent = parent;
        }

        #region Properties

        /// <summary>
        /// Each getter builds a new command object; the commands hold no state, so a binding just
        /// gets an equivalent command each time.
        /// </summary>
        public ICommand LoadedCommand => new DelegateCommand<RoutedEventArgs>(TransferOverlayOnLoaded);

        public ICommand CloseCommand => new DelegateCommand(OnClose);

        /// <summary>
        /// Binds to the parameterless TransferViewModelOnFinished overload, which opens the result
        /// file, not to the event handler that sets the finish flag.
        /// </summary>
        public ICommand OpenCommand => new DelegateCommand(TransferViewModelOnFinished);

        public ICommand ShowInFolderCommand => new DelegateCommand(OnShowInFolder);

        public bool TransferSuccessfullyFinished
        {
            get { return _TransferSuccessfullyFinished; }
            private set { _TransferSuccessfullyFinished = value; }
        }

        public bool IsSingleFile
        {
            get { return _IsSingleFile; }
            private set { _IsSingleFile = value; }
        }

        #endregion

        #region Methods

        void TransferOverlayOnLoaded(RoutedEventArgs e)
        {
            // The overlay comes from the event source; when the source is not a SubDialogOverlay,
            // nothing is shown.
            var ps = e.Source as SubDialogOverlay;

            ps?.ShowStaticDialog(_TransferViewModel, true);
        }

        void OnShowInFolder()
        {
            _TransferViewModel.ShowResultItemsCommand.Execute(null);
        }

        void TransferViewModelOnFinished()
        {
            _TransferViewModel.OpenFileOnDoubleClickCommand.Execute(null);
        }

        /// <summary>
        /// Closes the dialog and removes the entry directly; if Closed also fires, the second
        /// Remove finds nothing and the count stays the same.
        /// </summary>
        void OnClose()
        {
            _TransferViewModel.CloseDialog(true);
            _Parent.Remove(this);
        }

        void TransferViewModelOnClosed(object sender, System.EventArgs e)
        {
            // Detaching both handlers releases the dialog's references to this entry, so it stops
            // reacting to later events.
            _TransferViewModel.Closed -= TransferViewModelOnClosed;
            _TransferViewModel.Finished -= TransferViewModelOnFinished;
            GuiUtils.Invoke(() => _Parent.Remove(this));
        }

        void TransferViewModelOnFinished(object sender, System.EventArgs e)
        {
            // The flag is true only when State is TransferState.Finished at the moment the event
            // arrives; any other state sets it false. The private setter raises nothing, so the
            // notification is sent explicitly.
            TransferSuccessfullyFinished = _TransferViewModel.State == TransferState.Finished;
            RaisePropertyChanged(() => TransferSuccessfullyFinished);
        }

        #endregion
    }
}
