/*
 * Binds the create-document dialog's XAML to its view model. The view model is kept so the app
 * list's double-click can reach its command. Another dialog can be shown on top through
 * SubDialogOverlay.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Apps.ViewModels;
using NeatView.ViewModels;

namespace DalmeLio.Apps.Views
{
    public partial class CreateDocumentDialog : UserControl
    {
        private readonly CreateDocumentDialogViewModel _vm;

        public CreateDocumentDialog(CreateDocumentDialogViewModel vm)
        {
            _vm = vm;
            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Shows a dialog over this one and completes when it is closed.
        /// </summary>
        public async Task ShowDialog(DialogViewModel dialog)
        {
            await SubDialogOverlay.ShowDialog(dialog);
        }

        /// <summary>
        /// The command runs only when CanExecute accepts the event args, so a command that refuses
        /// them ignores the double-click.
        /// </summary>
        private void OnAppsListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_vm.MouseDoubleClickCommand.CanExecute(e))
                _vm.MouseDoubleClickCommand.Execute(e);
        }
    }
}
