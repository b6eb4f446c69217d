namespace DalmeLio.Recording.Models
{
	/// <summary>
	/// The recorder's settings, kept in its settings file (Misc.Settings).
	/// </summary>
	public class SettingsModel
	{
		/// <summary>Device name of the display to record (e.g. \\.\DISPLAY1); null records the display holding the recorder window.</summary>
		public string Display { get; set; }

		/// <summary>Seconds counted down before a recording starts; 0 starts at once.</summary>
		public int CountdownSeconds { get; set; } = 3;

		/// <summary>Minimizes the recorder window when a recording starts.</summary>
		public bool MinimizeOnRecord { get; set; } = true;

		public bool RecordAudio { get; set; }

		/// <summary>Frames per second of the video.</summary>
		public int Framerate { get; set; } = 30;

		/// <summary>Video quality, 0-100.</summary>
		public int Quality { get; set; } = 70;

		/// <summary>Puts the finished file on the clipboard.</summary>
		public bool CopyToClipboard { get; set; }

		/// <summary>Hands the finished file to DalmeLio's quick share (`share --files`).</summary>
		public bool AutoShare { get; set; }

		/// <summary>Global hotkey that stops the recording (HotkeyBox form, e.g. "Ctrl+Shift+F10"); empty turns it off.</summary>
		public string StopHotKey { get; set; } = "Ctrl+Shift+F10";

		/// <summary>Global hotkey that pauses or resumes the recording; empty turns it off.</summary>
		public string PauseHotKey { get; set; } = "Ctrl+Shift+F9";
	}
}
