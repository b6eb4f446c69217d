/*
 * Hosts the FileOrFolderAskDialog layout, using the view model given to the constructor as its
 * data context.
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
	/// Interaction logic for FileOrFolderAskDialog.xaml
	/// </summary>
	public partial class FileOrFolderAskDialog: UserControl
	{
		public FileOrFolderAskDialog(FileOrFolderAskDialogViewModel vm)
		{
			// Assigned before InitializeComponent so the bindings built during loading resolve
			// against this view model right away.
			this.DataContext = vm;
			this.InitializeComponent();
		}
	}
}
