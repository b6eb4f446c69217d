/*
 * Hosts the InvalidLicenseDialog layout, with the caller's view model as its data context.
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
	/// Interaction logic for InvalidLicenseDialog.xaml
	/// </summary>
	public partial class InvalidLicenseDialog: UserControl
	{
		/// <summary>
		/// The constructor is internal, so only code in this assembly can build the dialog; the
		/// view model is set before the XAML loads.
		/// </summary>
		internal InvalidLicenseDialog(InvalidLicenseDialogViewModel vm)
		{
			DataContext = vm;
			this.InitializeComponent();
		}
	}
}
