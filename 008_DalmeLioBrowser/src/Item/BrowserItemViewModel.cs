/*
 * Base view-model for one item in the browser, wrapping a FileEntryBase model. Most display
 * properties read from and write through to that model. Name, encryption and extension
 * notifications fire together from the Name and Model setters. Capability flags come from the
 * entry Type. Favorites go through the account's connection manager, thumbnails through
 * ThumbnailsManager and then back into SetThumbnail, and child folders are computed only while
 * IsExpanded is true. Subclasses supply content, sub-folders, icons, properties and menus through
 * virtual hooks. The base class returns null or empty from most of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Encryption.Crypto;
using GalaSoft.MvvmLight;
using NeatView.Misc;


namespace DalmeLio.Browser.Item
{
    public partial class BrowserItemViewModel : ViewModelBase
    {
        /// <summary>
        /// A count of 1 lets only one holder in at a time. It is exposed so callers can run
        /// thumbnail work for this item one job at a time.
        /// </summary>
        private readonly SemaphoreSlim _thumbnailSemaphore = new SemaphoreSlim(1, 1);
        public SemaphoreSlim ThumbnailSemaphore => _thumbnailSemaphore;

        protected FileEntryBase _model;
        
        /// <summary>
        /// A DummyFileEntry stands in so that the many getters reading Model have an object to
        /// read.
        /// </summary>
        public BrowserItemViewModel()
        {
            _model = new DummyFileEntry();
            LeakTracker.Track(this);
        }

        /// <summary>
        /// BrowserItem.Create reaches this form through Activator with the entry as the only
        /// argument.
        /// </summary>
        protected BrowserItemViewModel(FileEntryBase model)
        {
            _model = model;
            LeakTracker.Track(this);
        }

        /// <summary>
        /// The base Account is null, so Manager is null unless a subclass supplies an account.
        /// OnOpenedInBrowser checks for this before using it.
        /// </summary>
        protected ConnectionManagerBase Manager => Account == null ? null : ConnectionManagerProvider.GetConnectionManager(Account);

        public virtual AccountBase Account => null;
        /// <summary>
        /// The flags below are derived from Type and IsDirectory. For example, a VirtualFolder
        /// directory can take neither sub-folders nor transfers, yet CanUploadFileInto still
        /// returns true for it.
        /// </summary>
        public virtual bool CanCreateSubFolder => Type != StorageEntryType.VirtualFolder;
        public virtual bool CanTransferInto => IsDirectory && Type != StorageEntryType.VirtualFolder;
        public virtual bool CanBeDeleted => Type == StorageEntryType.File || Type == StorageEntryType.Directory;
        public virtual bool CanBeRenamed => Type == StorageEntryType.File || Type == StorageEntryType.Directory;
        public virtual bool CanBeSharedAsLink => Type == StorageEntryType.File || Type == StorageEntryType.Directory;
        public virtual bool CanUploadFileInto => IsDirectory;
        public virtual bool CanBeAddedToFavorites => Type == StorageEntryType.Directory;
        public virtual bool CanBeTransferred => Type == StorageEntryType.File || Type == StorageEntryType.Directory;
        /// <summary>
        /// Static and shared by every item, keyed by logo resource path. It is filled by
        /// GetFolderIcon and never emptied.
        /// </summary>
        private static readonly Dictionary<string, BitmapImage> _modelIconCache = new Dictionary<string, BitmapImage>();

        /// <summary>
        /// Null means no thumbnail is loaded yet. LoadPreviewImage returns early when it is set, so
        /// each item is loaded at most once.
        /// </summary>
        private BitmapImage _thumbnail;

        /// <summary>
        /// Indicates whether this item has a loaded thumbnail.
        /// </summary>
        public bool HasThumbnail => _thumbnail != null;

        /// <summary>
        /// Optional secondary line rendered under the tree-item label; null hides the line.
        /// </summary>
        public virtual string TreeViewNote => null;

        /// <summary>
        /// Optional per-leaf toolbar. Returns null when the item has no such toolbar.
        /// </summary>
        public virtual IEnumerable<MenuItem> TreeViewToolbar => null;

        /// <summary>
        /// When true, the tree view row's toolbar stays visible regardless of whether the item
        /// is expanded.
        /// </summary>
        public virtual bool KeepTreeViewToolbarVisible => false;

        /// <summary>
        /// Like the other UI-state setters here, it raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public bool ShowAddedBadge
        {
            get => _showAddedBadge;
            set
            {
                if (value == _showAddedBadge)
                {
                    return;
                }

                _showAddedBadge = value;
                RaisePropertyChanged(nameof(ShowAddedBadge));
            }
        }

        public virtual bool IsTopLevelTreeItem => false;
        
        private bool _isAddedToFavorites;

        public bool IsAddedToFavorites
        {
            get => _isAddedToFavorites;
            set
            {
                if (value == _isAddedToFavorites)
                {
                    return;
                }
                
                _isAddedToFavorites = value;
                RaisePropertyChanged(nameof(IsAddedToFavorites));
            }
        }

        private int _orderIndex;
        private bool _showAddedBadge;

        public int OrderIndex
        {
            get => _orderIndex;
            set
            {
                if (value == _orderIndex)
                {
                    return;
                }
                
                _orderIndex = value;
                RaisePropertyChanged(nameof(OrderIndex));
            }
        }

        /// <summary>
        /// Commands are built on first access and kept in their backing fields, so bindings always
        /// see the same instance.
        /// </summary>
        public ICommand AddToFavoritesCommand
        {
            get { return _addToFavoritesCommand ?? (_addToFavoritesCommand = new DelegateCommand(AddToFavorites)); }
        }
        public ICommand RemoveFromFavoritesCommand
        {
            get { return _removeFromFavoritesCommand ?? (_removeFromFavoritesCommand = new DelegateCommand(RemoveFromFavoritesAsync)); }
        }

        /// <summary>
        /// The flag is updated only after the service call completes.
        /// </summary>
        private async void RemoveFromFavoritesAsync()
        {
            await Manager.FavoritesService.RemoveFromFavorites(Model);
            IsAddedToFavorites = false;
        }

        private async void AddToFavorites()
        {
            await Manager.FavoritesService.AddToFavorites(Model);
            IsAddedToFavorites = true;
        }
        
        public ICommand LoadPreviewImageCommand
        {
            get {
                return _loadPreviewImageCommand ?? (_loadPreviewImageCommand = new DelegateCommand<BrowserViewModel>
                  (LoadPreviewImage));
            }
        }

        /// <summary>
        /// The checks run in order: already loaded, directory, encrypted by name, then MIME type.
        /// For example, "image/png" starts a load, while "text/plain" or a null MimeType does
        /// nothing.
        /// </summary>
        private void LoadPreviewImage(BrowserViewModel browserViewModel)
        {
            if (_thumbnail != null)
            {
                return;
            }
            
            if (Model.IsDirectory)
            {
                return;
            }
            
            if (IsEncrypted)
            {
                return;
            }
            
            if (Model.MimeType?.StartsWith("image/") == true)
            {
                ThumbnailsManager.Instance.LoadThumbnail(this, browserViewModel);
            }
        }

        /// <summary>
        /// Change notification for this property comes from SetThumbnail and
        /// NotifyThumbnailChanged.
        /// </summary>
        public ImageSource Thumbnail => _thumbnail;

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (value == _isBusy)
                {
                    return;
                }
                
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private double _treeViewTopMargin = 0;

        public double TreeViewTopMargin
        {
            get => _treeViewTopMargin;
            set
            {
                if (value.Equals(_treeViewTopMargin))
                {
                    return;
                }
                
                _treeViewTopMargin = value;
                RaisePropertyChanged(nameof(TreeViewTopMargin));
            }
        }

        /// <summary>
        /// Type is a write-through to the model and raises no notification of its own.
        /// </summary>
        public StorageEntryType Type
        {
            get { return Model.Type; }
            set { Model.Type = value; }
        }

        /// <summary>
        /// Replacing the model notifies only Name and the three name-derived properties. Bindings
        /// to Size, FullName, Type and similar values are not told.
        /// </summary>
        public virtual FileEntryBase Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => IsEncrypted);
                RaisePropertyChanged(() => FileExtension);
                RaisePropertyChanged(() => FileExtensionDisplay);
            }
        }

        /// <summary>
        /// Returns null when the model is null.
        /// </summary>
        public string ID => Model?.ID;

        /// <summary>
        /// Recomputed through the virtual GetFolderIcon on every read.
        /// </summary>
        public object FolderIcon => GetFolderIcon();

        public virtual bool HasSubFolders => false;

        /// <summary>
        /// Renaming also changes the extension and encryption state, so those notifications are
        /// raised together.
        /// </summary>
        public virtual string Name
        {
            get { return Model.Name; }
            set
            {
                Model.Name = value;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => IsEncrypted);
                RaisePropertyChanged(() => FileExtension);
                RaisePropertyChanged(() => FileExtensionDisplay);
            }
        }

        /// <summary>
        /// Directories report -1 instead of the model's size.
        /// </summary>
        public long Size => IsDirectory ? -1 : Model.Size;

        private bool _isCut;

        public bool IsCut
        {
            get => _isCut;
            set
            {
                if (value == _isCut)
                {
                    return;
                }
                
                _isCut = value;
                RaisePropertyChanged(() => IsCut);
            }
        }

        public DateTime? LastModification
        {
            get { return Model.LastModification; }
            set { Model.LastModification = value; }
        }

        public string FullName
        {
            get { return Model.FullName; }
            set { Model.FullName = value; }
        }

        public bool IsDirectory
        {
            get { return Model.IsDirectory; }
            set { Model.IsDirectory = value; }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                {
                    return;
                }
                
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        private ICommand _loadPreviewImageCommand;
        private ICommand _addToFavoritesCommand;
        private ICommand _removeFromFavoritesCommand;

        /// <summary>
        /// Null for directories and when the helper finds no extension. The first character of the
        /// helper's result is dropped and the rest is upper-cased. For example, ".jpeg" becomes
        /// "JPEG".
        /// </summary>
        public string FileExtension
        {
            get
            {
                if (IsDirectory)
                {
                    return null;
                }

                var extension = CommonHelper.GetExtension(Name);
                return string.IsNullOrEmpty(extension) ? (string)null : extension.Substring(1).ToUpper();
            }
        }

        /// <summary>
        /// Extensions of up to five characters are shown as they are. Longer ones are cut to four
        /// characters plus an ellipsis, so "MARKDOWN" becomes "MARK…".
        /// </summary>
        public string FileExtensionDisplay
        {
            get
            {
                var ext = FileExtension;
                return string.IsNullOrEmpty(ext)
                    ? ext
                    : ext.Length <= 5 ? ext : ext.Substring(0, 4) + "…";
            }
        }

        /// <summary>
        /// Decided from the file name alone. Directories never count as encrypted.
        /// </summary>
        public bool IsEncrypted => !IsDirectory && DalmelioEncryptionContainer.IsEncrypted(Name);

        private bool _isExpanded;

        /// <summary>
        /// Expanding raises HasSubFolders and SubFoldersView so the tree reads the children.
        /// Collapsing raises only IsExpanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded)
                {
                    return;
                }
                
                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
                
                if(value)
                {
                    RaisePropertyChanged(() => HasSubFolders);
                    RaisePropertyChanged(() => SubFoldersView);
                }
            }
        }

        /// <summary>
        /// Null while collapsed. While expanded, each read calls GetSubFolders again.
        /// </summary>
        public IEnumerable<BrowserItemViewModel> SubFoldersView => IsExpanded ? GetSubFolders() : null;

        public virtual IEnumerable<MenuItem> GetBrowserContextMenuItems()
        {
            return Enumerable.Empty<MenuItem>();
        }
        public virtual IEnumerable<MenuItem> GetBrowserToolbarButtons(BrowserViewModel browserViewModel)
        {
            return Enumerable.Empty<MenuItem>();
        }


        /// <summary>
        /// The base returns a null task rather than an empty collection, so callers or overrides
        /// must handle that.
        /// </summary>
        public virtual Task<ObservableCollection<BrowserItemViewModel>>GetContent(bool refresh = false)
        {
            return null;
        }

        /// <summary>
        /// Only Account entries whose account has a small logo path get an icon. Each path is
        /// loaded once and then frozen, which lets one BitmapImage be shared by every item.
        /// </summary>
        protected virtual object GetFolderIcon()
        {
            if (Type == StorageEntryType.Account &&
                this.Account?.SmallLogoResourcePath != null)
            {
                var path = this.Account.SmallLogoResourcePath;
                if (!_modelIconCache.TryGetValue(path, out var img))
                {
                    img = new BitmapImage(new Uri(path));
                    img.Freeze();
                    _modelIconCache[path] = img;
                }
                return img;
            }
            
            return null;
        }

        public virtual void StopLoading()
        {
        }

        /// <summary>
        /// Delegates to the model's own text form.
        /// </summary>
        public override string ToString()
        {
            return Model.ToString();
        }

        protected virtual IEnumerable<BrowserItemViewModel> GetSubFolders()
        {
            return null;
        }

        public virtual IEnumerable<DisplayProperty> GetProperties()
        {
            return null;
        }

        /// <summary>
        /// Passing null clears the thumbnail and lets LoadPreviewImage load it again.
        /// </summary>
        internal void SetThumbnail(BitmapImage image)
        {
            _thumbnail = image;
            NotifyThumbnailChanged();
        }

        internal void NotifyThumbnailChanged()
        {
            RaisePropertyChanged(() => Thumbnail);
        }

        /// <summary>
        /// An empty property name tells bindings that every property may have changed.
        /// </summary>
        internal void NotifyAllChanged()
        {
            RaisePropertyChanged(string.Empty);
        }

        public virtual void OnBrowserClose()
        {
        }

        /// <summary>
        /// Async void: the favorite flag is filled in once the service answers. Items without a
        /// connection manager keep their current flag.
        /// </summary>
        public virtual async void OnOpenedInBrowser()
        {
            if (Manager != null)
            {
                IsAddedToFavorites = await Manager.FavoritesService.IsAddedToFavorites(Model);
            }
        }    
        
        /// <summary>
        /// Re-raising SubFoldersView makes bindings read GetSubFolders again while the item is
        /// expanded.
        /// </summary>
        public void RefreshSubFolders()
        {
            RaisePropertyChanged(() => SubFoldersView);
        }

    }
}
