using System.Windows.Controls;

namespace DalmeLio.Dialogs.Extras.Views
{
    /// <summary>
    /// The notifications list under the bell; its DataContext is the NotificationsViewModel.
    /// </summary>
    public partial class NotificationPopup : UserControl
    {
        public NotificationPopup()
        {
            InitializeComponent();
        }
    }
}
