/*
 * Wraps a SyncItem for display and editing. The folder setters write straight into the wrapped
 * model and raise a change only when the value differs. UpdateModel swaps in a new model and
 * announces every property as changed, so the button view models, rebuilt on each read, reflect
 * the new folders.
 */
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.Sync;
using GalaSoft.MvvmLight;

namespace DalmeLio.BackupSync.ViewModels.Sync
{
    public class ItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced by UpdateModel. The setters mutate this object, so any holder of the same
        /// SyncItem sees the edits.
        /// </summary>
        private SyncItem _model;

        public ItemViewModel(SyncItem model)
        {
            _model = model;
        }

        public string Id
        {
            get
            {
                return _model.Id;
            }
        }

        public System.DateTime DateAdded
        {
            get
            {
                return _model.Added;
            }
        }

        public SyncItem Model
        {
            get
            {
                return _model;
            }
        }

        public FileEntryBase SourceFolder
        {
            get
            {
                return _model.SourceFolder;
            }
            set
            {
                // object.Equals handles null on either side, and an equal value raises no
                // notification.
                if (Equals(value, _model.SourceFolder)) return;

                _model.SourceFolder = value;

                RaisePropertyChanged();
            }
        }

        public FileEntryBase SourceParentFolder
        {
            get
            {
                return _model.SourceParentFolder;
            }
            set
            {
                if (Equals(value, _model.SourceParentFolder)) return;

                _model.SourceParentFolder = value;

                RaisePropertyChanged();
            }
        }

        public FileEntryBase TargetFolder
        {
            get
            {
                return _model.TargetFolder;
            }
            set
            {
                if (Equals(value, _model.TargetFolder)) return;

                _model.TargetFolder = value;

                RaisePropertyChanged();
            }
        }

        public FileEntryBase TargetParentFolder
        {
            get
            {
                return _model.TargetParentFolder;
            }
            set
            {
                if (Equals(value, _model.TargetParentFolder)) return;

                _model.TargetParentFolder = value;

                RaisePropertyChanged();
            }
        }

        public void UpdateModel(SyncItem obj)
        {
            _model = obj;

            // An empty property name tells bindings that all properties changed, so Id, DateAdded,
            // the folders and both button view models are read again.
            RaisePropertyChanged("");
        }

        public ItemButtonViewModel SourceFolderButtonViewModel
        {
            get
            {
                // A new button view model is built on every read from the current folder pair.
                return new ItemButtonViewModel(SourceFolder, SourceParentFolder).BuildUp();
            }
        }

        public ItemButtonViewModel TargetFolderButtonViewModel
        {
            get
            {
                return new ItemButtonViewModel(TargetFolder, TargetParentFolder).BuildUp();
            }
        }
    }
}
