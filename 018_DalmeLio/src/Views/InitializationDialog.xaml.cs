/*
 * Sets the given view model as the dialog's data context and builds the XAML content, then passes
 * the finished control back to the view model through RaiseInitDialogCallback.
 */
using System.Windows;
using System.Windows.Controls;
using DalmeLio.ViewModels;

namespace Views;

public sealed partial class InitializationDialog : UserControl
{
    public InitializationDialog(InitializationDialogViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
        viewModel.RaiseInitDialogCallback(this);
    }
}
