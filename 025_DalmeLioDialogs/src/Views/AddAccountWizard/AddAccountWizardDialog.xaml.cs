/*
 * Code-behind for the add-account wizard dialog, which binds to the view model passed in.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels.Wizards;

namespace DalmeLio.Dialogs.Views.AddAccountWizard
{
    /// <summary>
    /// Логика взаимодействия для AddAccountWizardDialog.xaml
    /// </summary>
    public partial class AddAccountWizardDialog : UserControl
    {
        public AddAccountWizardDialog(AddAccountWizardDialogViewModel dtx)
        {
            // Assigned before InitializeComponent, so the view model is already in place when the
            // XAML elements are created.
            DataContext = dtx;
            InitializeComponent();
        }
    }
}
