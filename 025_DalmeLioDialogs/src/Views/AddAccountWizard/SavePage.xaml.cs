/*
 * Code-behind for the display-name page. When the name box's text changes while the box lacks
 * focus, so not from typing, it selects all the text and takes focus, letting the user overwrite
 * the proposed name.
 */
using System.Windows.Controls;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

namespace DalmeLio.Dialogs.Views.AddAccountWizard
{
	/// <summary>
	/// Interaction logic for SavePage.xaml
	/// </summary>
	public partial class SavePage : UserControl
	{
		public SavePage(SavePageViewModel vm)
		{
			DataContext = vm;
			InitializeComponent();
			displayNameBox.TextChanged += OnDisplayNameBoxTextChanged;
		}

		private void OnDisplayNameBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			if (!displayNameBox.IsFocused)
			{
				displayNameBox.Select(0, displayNameBox.Text.Length);
				displayNameBox.Focus();
			}
		}
	}
}
