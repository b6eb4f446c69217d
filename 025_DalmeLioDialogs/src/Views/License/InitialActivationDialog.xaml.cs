/*
 * Hosts the InitialActivationDialog layout for the license views, using the given view model as
 * its data context.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DalmeLio.Dialogs.ViewModels.License;

namespace DalmeLio.Dialogs.Views.License
{
	/// <summary>
	/// Interaction logic for InitialActivationDialog.xaml
	/// </summary>
	public partial class InitialActivationDialog: UserControl
	{
		public InitialActivationDialog(InitialActivationDialogViewModel vm)
		{
			// Set before InitializeComponent so the bindings resolve against this view model as
			// soon as they are created.
			this.DataContext = vm;
			this.InitializeComponent();
		}
	}
}
