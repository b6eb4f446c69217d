/*
 * Builds the dialog view with the view model it is given already set as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Misc;
using DalmeLio.Models;
using NeatView.ViewModels;

namespace DalmeLio.Apps.Views;

public partial class AppDialog : UserControl
{
	public AppDialog( AppDialogViewModel vm )
	{
		// Set before InitializeComponent so that bindings in the markup find the view model as
		// soon as they are created.
		DataContext = vm;
		InitializeComponent();
	}
}
