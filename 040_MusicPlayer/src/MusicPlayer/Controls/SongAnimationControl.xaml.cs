using System.Windows;
using System.Windows.Controls;

namespace MusicPlayer.Controls
{
	/// <summary>
	/// Interaction logic for SongAnimationControl.xaml
	/// </summary>
	public partial class SongAnimationControl : UserControl
	{
		/// <summary>
		/// The control has no logic of its own.
		/// </summary>
		public SongAnimationControl()
		{
			InitializeComponent();
		}
	}
}
