/*
 * The view model is assigned before InitializeComponent, so the bindings declared in the XAML find
 * their source when the elements are built.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
    /// <summary>
    /// Interaction logic for UploadFromUrlDialog.xaml
    /// </summary>
    public partial class UploadFromUrlDialog : UserControl
    {
        public UploadFromUrlDialog(UploadFromUrlViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
