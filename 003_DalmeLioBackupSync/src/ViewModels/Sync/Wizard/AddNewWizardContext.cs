/*
 * Shared state for the two wizard pages: the item being created or edited, whether this is an
 * edit, and the overlay the folder pickers open on.
 */
using DalmeLio.Core.Base;
using DalmeLio.Models.Sync;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Sync.Wizard
{
    internal sealed class AddNewWizardContext : WizardContext
    {
        public AddNewWizardContext()
        {
            Item = new ItemViewModel(new SyncItem());
        }

        public AddNewWizardContext(ItemViewModel item)
        {
            // Edits work on a JSON copy, so the wizard leaves the listed row's model unchanged.
            var newModel = DalmeLio.Core.Base.Utils.JsonClone(item.Model);

            Item = new ItemViewModel(newModel);

            IsEdit = true;
        }

        public bool IsEdit { get; private set; }

        public ItemViewModel Item { get; set; }

        public SyncItem Model { get { return Item.Model; } }

        public SubDialogOverlay Overlay { get; set; }
    }
}
