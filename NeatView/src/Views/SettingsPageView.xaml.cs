using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>
    /// View of <see cref="SettingsPageViewModel"/>: the settings pages (Items) as tabs down the
    /// left side, the selected page's view on the right. The tab control is named "TabControl".
    /// </summary>
    public partial class SettingsPageView : UserControl
    {
        public SettingsPageView(SettingsPageViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
