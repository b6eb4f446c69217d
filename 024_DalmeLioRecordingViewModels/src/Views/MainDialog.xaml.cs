using System.Windows.Controls;

namespace DalmeLio.Recording.Views
{
	/// <summary>
	/// The recorder's view (MainDialogViewModel); its SubDialogOverlay shows errors and the settings page.
	/// </summary>
	public partial class MainDialog : UserControl
	{
		public MainDialog()
		{
			InitializeComponent();
		}
	}
}
