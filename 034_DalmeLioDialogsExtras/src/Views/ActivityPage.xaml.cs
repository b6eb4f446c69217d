/*
 * Code-behind for the activity page: it binds the given view model, then focuses a text box and
 * selects its text whenever the wired boolean property turns true.
 */
using System.Windows;
using System.Windows.Controls;
using NeatView.ViewModels;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Extras.ViewModels.Activity;
using DalmeLio.Dialogs.Extras.Models;
using NeatView.Controls;
using NeatView.Misc;

namespace DalmeLio.Dialogs.Extras.Views
{
    public partial class ActivityPage : UserControl
    {
        public ActivityPage(ActivityPageVm viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        private void TextBoxSetFocusOnVisible(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Only the change to true acts, and sender must be a TextBox or the cast throws.
            if (!(bool)e.NewValue)
                return;
            TextBox tb = (TextBox)sender;
            tb.Focus();
            tb.SelectAll();
        }
    }
}
