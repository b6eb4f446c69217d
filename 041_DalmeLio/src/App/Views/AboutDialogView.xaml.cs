/*
 * Code-behind for the about dialog, which shows an AboutDialogViewModel passed in by the caller.
 */
using System.Windows.Controls;
using DalmeLio.ViewModels;

namespace App.Views
{
    public partial class AboutDialogView : UserControl
    {
        public AboutDialogView(AboutDialogViewModel vm)
        {
            // The view model is assigned before InitializeComponent, so bindings that the XAML
            // creates can resolve against it as soon as they are built.
            DataContext = vm;
            InitializeComponent();
        }
    }
}
