using System.Windows.Controls;

namespace App.Views
{
    public sealed partial class SettingsPopupChromeView : UserControl
    {
        /// <summary>
        /// The settings popup of the window chrome; the code that creates it sets its data context.
        /// </summary>
        public SettingsPopupChromeView()
        {
            InitializeComponent();
        }
    }
}
