/*
 * Browser entry registered under the name "Sync" that shows the sync icon. Each CreateDialog call
 * builds a fresh sync list dialog and keeps it in _dlg, replacing the previous one.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Core.Misc;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Sync
{
    public class BrowserItemViewModel : BrowserDialogItemViewModel
    {
        private DialogViewModel _dlg;

        public BrowserItemViewModel() : base("Sync")
        {
        }

        public override NeatView.ViewModels.DialogViewModel CreateDialog()
        {
            _dlg = new DialogViewModel().BuildUp();

            return _dlg;
        }

        protected override object GetFolderIcon()
        {
            return FlatIcon.Get("SyncIcon");
        }
    }
}
