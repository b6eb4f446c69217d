/*
 * Hosts the EncryptDialog layout, with the EncryptionDialogVm supplied by the caller as its data
 * context.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
	/// <summary>
	/// Interaction logic for EncryptDialog.xaml
	/// </summary>
	public partial class EncryptDialog: UserControl
	{
		public EncryptDialog(EncryptionDialogVm vm)
		{
			// Set first so the bindings created by InitializeComponent see the view model
			// immediately rather than an empty context.
			this.DataContext = vm;
			this.InitializeComponent();
		}
	}
}
