/*
 * Hosts the CopyCliReferenceDialog layout, with the view model passed to the constructor as its
 * data context.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels;

namespace DalmeLio.Dialogs.Views
{
	/// <summary>
	/// Interaction logic for CopyCliReferenceDialog.xaml
	/// </summary>
	public partial class CopyCliReferenceDialog: UserControl
	{
		public CopyCliReferenceDialog(CopyCliReferenceDialogViewModel vm)
		{
			// Assigned before InitializeComponent so the XAML bindings find the view model as soon
			// as they are created.
			this.DataContext = vm;
			this.InitializeComponent();
		}
	}
}
