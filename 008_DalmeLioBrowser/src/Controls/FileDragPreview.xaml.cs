/*
 * Builds the picture shown while browser items are dragged. The item constructor shows the folder
 * preview for a directory and the file preview for anything else. The count constructor shows the
 * count grid instead. Each constructor stores its argument, so the other field keeps its default
 * of 0 or null.
 */
using DalmeLio.Browser.Item;
using System.Windows.Controls;

namespace DalmeLio.Browser.Controls {
    public partial class FileDragPreview : UserControl {
        private readonly int _itemsCount;
        private readonly BrowserItemViewModel _item;

        public FileDragPreview( BrowserItemViewModel item ) {
            _item = item;
            InitializeComponent( );

            // Item reads _item, which is set above. The check has to follow InitializeComponent
            // because the viewbox fields exist only once the XAML is loaded.
            if( Item.IsDirectory ) {
                FolderPreviewViewbox.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                FilePreviewViewbox.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public FileDragPreview( int itemsCount ) {
            _itemsCount = itemsCount;
            InitializeComponent( );
            CountPreviewGrid.Visibility = System.Windows.Visibility.Visible;
        }

        public int ItemsCount {
            get {
                return _itemsCount;
            }
        }

        public BrowserItemViewModel Item {
            get {
                return _item;
            }
        }
    }
}
