using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight;
using NeatView.ViewModels;

namespace DalmeLio.Browser.Item
{
    /// <summary>
    /// Item in the browser tree that opens a dialog instead of navigating into a
    /// directory on remote storage.
    ///
    /// <see cref="CreateDialog"/> builds a fresh dialog view-model; the item never loads children.
    /// </summary>
    public abstract class BrowserDialogItemViewModel : BrowserItemViewModel
    {
        protected BrowserDialogItemViewModel(string name)
        {
            // The item is marked as a directory so it is shown like a folder, while the Can*
            // overrides below turn off every folder operation.
            _model.Type = StorageEntryType.Dialog;
            _model.Name = name;
            // The name also serves as ID and path, so two dialog items with the same name share
            // one ID.
            _model.ID = name;
            _model.FullName = "/" + name;
            _model.IsDirectory = true;
        }

        /// <summary>Creates a fresh dialog view-model.</summary>
        public abstract DialogViewModel CreateDialog();

        private int _countBadgeValue;

        public Func<bool> OpenGate { get; set; }

        public override bool CanCreateSubFolder => false;
        public override bool CanTransferInto => false;
        public override bool CanBeDeleted => false;
        public override bool CanBeRenamed => false;
        public override bool CanBeSharedAsLink => false;
        public override bool CanUploadFileInto => false;
        public override bool CanBeTransferred => false;

        /// <summary>
        /// Optional count badge on the tree item.
        /// </summary>
        public int CountBadgeValue
        {
            get => _countBadgeValue;
            set
            {
                // Setting the same count again raises no notification.
                if (value == _countBadgeValue) return;
                _countBadgeValue = value;
                RaisePropertyChanged(nameof(CountBadgeValue));
            }
        }

        /// <summary>
        /// A new collection is made on every call, so callers never share or change one instance.
        /// </summary>
        public override Task<ObservableCollection<BrowserItemViewModel>> GetContent(bool refresh = false)
        {
            // Never filesystem-enumerated — empty on both refresh and non-refresh calls.
            return Task.FromResult(new ObservableCollection<BrowserItemViewModel>());
        }
    }
}
