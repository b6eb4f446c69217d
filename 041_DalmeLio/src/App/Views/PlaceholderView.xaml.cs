using System.Windows.Controls;

namespace App.Views
{
    public sealed partial class PlaceholderView : UserControl
    {
        /// <summary>
        /// An empty view with no data context of its own.
        /// </summary>
        public PlaceholderView()
        {
            InitializeComponent();
        }
    }
}
