/*
 * Hosts the ProShowcase layout; it takes no view model and sets no DataContext, so it uses
 * whatever it inherits from its parent element.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalmeLio.Dialogs.Views.License
{
	/// <summary>
	/// Interaction logic for ProShowcase.xaml
	/// </summary>
	public partial class ProShowcase: UserControl
	{
		public ProShowcase()
		{
			this.InitializeComponent();
		}
	}
}
