using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The view of PopupNotificationsVm: the named elements its view model uses.
    /// </summary>
    internal partial class PopupNotificationsView : UserControl
    {
        public PopupNotificationsView(DalmeLio.ViewModels.Settings.PopupNotificationsVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
