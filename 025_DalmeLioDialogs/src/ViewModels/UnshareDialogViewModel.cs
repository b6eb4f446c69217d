/*
 * Asks whether to stop sharing one browser item. On confirmation it removes the item from sharing
 * through the connection manager for the item's account, with Esc mapped to cancel and Enter to
 * unshare.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Views;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Dialogs.ViewModels
{
    public class UnshareDialogViewModel : DialogViewModel<UnshareDialog>
    {
        public UnshareDialogViewModel(BrowserItemViewModel item)
        {
            Item = item;
        }

        public BrowserItemViewModel Item { get; }

        public override string Title => Loc.Get("Stop_sharing");
        public override object Icon  => FlatIcon.Get("share");
        public string QuestionText   => Loc.Get("unshare_this_item");

        protected override ICommand EscCommand   => CancelCommand;
        protected override ICommand EnterCommand => UnshareCommand;

        /// <summary>
        /// Each read of these properties builds a new command instance.
        /// </summary>
        public ICommand CancelCommand  => new DelegateCommand(() => CloseDialog(false));
        /// <summary>
        /// The task is discarded because UnshareAsync catches and reports its own errors.
        /// </summary>
        public ICommand UnshareCommand => new DelegateCommand(() => _ = UnshareAsync());

        private async Task UnshareAsync()
        {
            try
            {
                IsBusy = true;
                var connManager = ConnectionManagerProvider.GetConnectionManager(Item.Account);
                await connManager.RemoveFromShared(Item.Model);
                // The dialog closes with true only after removal succeeds; on failure it stays
                // open and shows an error dialog instead.
                await CloseDialog(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{nameof(UnshareDialogViewModel)}.{nameof(UnshareAsync)}");
                await Dialog.dialogVm.ShowDialog(DialogsUtil.ErrorV2(ex, "Stop_sharing", "Failed_to_stop_sharing"));
            }
            finally
            {
                // Busy is cleared in finally so both the success path and the error path reset it.
                IsBusy = false;
            }
        }
    }
}
