using System.Windows.Controls;

namespace DalmeLio.Recording.Views
{
	/// <summary>The recorder's settings page (SettingsDialogViewModel).</summary>
	public partial class SettingsDialog : UserControl
	{
		public SettingsDialog()
		{
			InitializeComponent();
		}
	}
}
