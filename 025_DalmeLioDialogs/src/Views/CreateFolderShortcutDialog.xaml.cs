/*
 * Hosts the CreateFolderShortcutDialog layout; the view model handed to the constructor becomes
 * its data context.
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
	/// Interaction logic for CreateFolderShortcutDialog.xaml
	/// </summary>
	public partial class CreateFolderShortcutDialog: UserControl
	{
		public CreateFolderShortcutDialog(CreateFolderShortcutDialogViewModel vm)
		{
			// Set ahead of InitializeComponent, so the bindings built while the XAML loads resolve
			// against this view model from the start.
			this.DataContext = vm;
			this.InitializeComponent();
		}
	}
}
