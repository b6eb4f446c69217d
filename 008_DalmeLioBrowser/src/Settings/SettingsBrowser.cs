/*
 * Keeps the browser pane's settings, each property pairing a nullable field with a getter and a
 * setter. Getters with a default write it into the field through an assignment expression and
 * unwrap it with .Value, raising no change notification. Setters store whatever they receive and
 * always call OnPropertyChanged, even when the value is unchanged. SortingType and
 * SortingDirection have no default and can be read as null.
 */
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Models;

namespace DalmeLio.Browser.Settings
{
    /// <summary>
    /// Browser settings. As in the other settings groups, a nullable backing field stays null until
    /// first read, when the getter stores its default.
    /// </summary>
    public class SettingsBrowser : SettingsBase
    {
        /// <summary>
        /// Null means the property has never been read or set. Once a getter or setter runs, the
        /// field holds a value and the default literal in the getter is no longer used.
        /// </summary>
        private KnownView? _defaultBrowserView;
        private bool? _isTreeViewVisible;
        private double? _treeViewWidth;
        private SortingType? _sortingType;
        private SortingDirection? _sortingDirection;
        private bool? _showFolderBackground;
        private ItemsVirtualization? _itemsVirtualization;
        private int? _virtualizationThreshold;
        private bool? _showDetailsPane;
        private int? _maximumImageSizeForPreview;
        private bool? _isShowPreviewOnStoragesWithoutNativeSupport;
        private bool? _isHomeSectionExpanded;
        private bool? _isRecentFilesItemPinned;
        private bool? _isFavoritesItemPinned;
        private bool? _isBackupItemPinned;
        private bool? _isScheduledTransferItemPinned;
        private bool? _showHiddenFiles;

        /// <summary>
        /// The view a new browser pane opens in.
        /// </summary>
        public KnownView DefaultBrowserView
        {
            // The assignment expression yields the stored KnownView?, and .Value unwraps it, so a
            // first read stores and returns Details and later reads return the field.
            get => _defaultBrowserView ?? (_defaultBrowserView = KnownView.Details).Value;
            set
            {
                _defaultBrowserView = value;
                // Raised on every set, equal value or not, because nothing compares the new value
                // with the old one first.
                OnPropertyChanged();
            }
        }

        public bool IsTreeViewVisible
        {
            get => _isTreeViewVisible ?? (_isTreeViewVisible = true).Value;
            set
            {
                _isTreeViewVisible = value;
                OnPropertyChanged();
            }
        }

        public double TreeViewWidth
        {
            // The int 250 converts implicitly to double?, so the first read stores and returns
            // 250.0. The setter accepts any width, including zero or negatives.
            get => _treeViewWidth ?? (_treeViewWidth = 250).Value;
            set
            {
                _treeViewWidth = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null until a sort is chosen: the listing keeps the provider's order.
        /// </summary>
        public SortingType? SortingType
        {
            // A plain pass-through of the nullable field, so assigning null returns the listing to
            // the unsorted state.
            get => _sortingType;
            set
            {
                _sortingType = value;
                OnPropertyChanged();
            }
        }

        public SortingDirection? SortingDirection
        {
            // Kept apart from SortingType, so a direction can be stored while no sort key is set,
            // or the reverse.
            get => _sortingDirection;
            set
            {
                _sortingDirection = value;
                OnPropertyChanged();
            }
        }

        public bool ShowFolderBackground
        {
            get => _showFolderBackground ?? (_showFolderBackground = true).Value;
            set
            {
                _showFolderBackground = value;
                OnPropertyChanged();
            }
        }

        public ItemsVirtualization ItemsVirtualization
        {
            // With the default Auto and a threshold of 500, a folder of 501 items is virtualized
            // and a folder of 500 is not.
            get => _itemsVirtualization ?? (_itemsVirtualization = ItemsVirtualization.Auto).Value;
            set
            {
                _itemsVirtualization = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Item count above which Auto virtualizes the list.
        /// </summary>
        public int VirtualizationThreshold
        {
            // Not validated: a threshold of 0 under Auto means any folder with one or more items
            // is virtualized.
            get => _virtualizationThreshold ?? (_virtualizationThreshold = 500).Value;
            set
            {
                _virtualizationThreshold = value;
                OnPropertyChanged();
            }
        }

        public bool ShowDetailsPane
        {
            // Unlike most flags here, it defaults to false, so the details pane starts hidden.
            get => _showDetailsPane ?? (_showDetailsPane = false).Value;
            set
            {
                _showDetailsPane = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// In megabytes.
        /// </summary>
        public int MaximumImageSizeForPreview
        {
            // Defaults to 10 megabytes. The value is stored as given, so zero or negative sizes
            // are not rejected here.
            get => _maximumImageSizeForPreview ?? (_maximumImageSizeForPreview = 10).Value;
            set
            {
                _maximumImageSizeForPreview = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Download small images to preview them where the provider has no thumbnails.
        /// </summary>
        public bool IsShowPreviewOnStoragesWithoutNativeSupport
        {
            get => _isShowPreviewOnStoragesWithoutNativeSupport ?? (_isShowPreviewOnStoragesWithoutNativeSupport = true).Value;
            set
            {
                _isShowPreviewOnStoragesWithoutNativeSupport = value;
                OnPropertyChanged();
            }
        }

        public bool IsHomeSectionExpanded
        {
            get => _isHomeSectionExpanded ?? (_isHomeSectionExpanded = true).Value;
            set
            {
                _isHomeSectionExpanded = value;
                OnPropertyChanged();
            }
        }

        public bool IsRecentFilesItemPinned
        {
            // Each of the four pin flags defaults to true and is stored on its own, so changing
            // one leaves the others untouched.
            get => _isRecentFilesItemPinned ?? (_isRecentFilesItemPinned = true).Value;
            set
            {
                _isRecentFilesItemPinned = value;
                OnPropertyChanged();
            }
        }

        public bool IsFavoritesItemPinned
        {
            get => _isFavoritesItemPinned ?? (_isFavoritesItemPinned = true).Value;
            set
            {
                _isFavoritesItemPinned = value;
                OnPropertyChanged();
            }
        }

        public bool IsBackupItemPinned
        {
            get => _isBackupItemPinned ?? (_isBackupItemPinned = true).Value;
            set
            {
                _isBackupItemPinned = value;
                OnPropertyChanged();
            }
        }

        public bool IsScheduledTransferItemPinned
        {
            get => _isScheduledTransferItemPinned ?? (_isScheduledTransferItemPinned = true).Value;
            set
            {
                _isScheduledTransferItemPinned = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the browser shows the local computer's hidden entries (the View menu toggles it).
        /// Defaults to false, so hidden files stay out of its view; listings, transfers and
        /// backups carry them whatever it says.
        /// </summary>
        public bool ShowHiddenFiles
        {
            get => _showHiddenFiles ?? (_showHiddenFiles = false).Value;
            set
            {
                // The setter only stores the flag and raises OnPropertyChanged; nothing here
                // refreshes an open listing.
                _showHiddenFiles = value;
                OnPropertyChanged();
            }
        }
    }
}
