/*
 * Code-behind for the main window content, which binds the window view model and its notifications
 * part.
 */
using System.Windows.Controls;
using DalmeLio.ViewModels;

namespace App.Views
{
    public partial class MainWindowView : UserControl
    {
        public MainWindowView(MainWindowViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            // The notify button is rebound to the notifications sub-model, so its bindings are
            // resolved against that model.
            NotifyButton.DataContext = vm.Notifications;
        }
    }
}
