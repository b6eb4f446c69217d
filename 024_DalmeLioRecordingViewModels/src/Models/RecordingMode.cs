namespace DalmeLio.Recording.Models
{
	/// <summary>
	/// What a recording captures. The names are also the payload a hotkey launch passes on the
	/// command line or to the running recorder (MainDialogViewModel.HandleInstanceRequest).
	/// </summary>
	public enum RecordingMode
	{
		FullScreen,
		Region,
		Window
	}
}
