/*
 * Code-behind for a XAML popup control that only loads its markup.
 */
using System.Windows.Controls;

namespace DalmeLio.Browser.Controls {
    public partial class SearchPopup : UserControl {
        public SearchPopup( ) {
            InitializeComponent( );
        }
    }
}
