/*
 * Hosts the FreePlanPickerDialog layout for the license views, with the caller's view model as its
 * data context.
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
	/// Interaction logic for FreePlanPickerDialog.xaml
	/// </summary>
	public partial class FreePlanPickerDialog: UserControl
	{
		public FreePlanPickerDialog(FreePlanPickerDialogViewModel vm)
		{
			// Set before InitializeComponent so the bindings resolve against this view model as
			// soon as they exist.
			this.DataContext = vm;
			this.InitializeComponent();
		}
	}
}
