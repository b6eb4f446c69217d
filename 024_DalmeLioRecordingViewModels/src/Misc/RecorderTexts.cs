using System.Collections.Generic;
using System.ComponentModel;
using NeatView.Misc;

namespace DalmeLio.Recording.Misc
{
	/// <summary>
	/// The recorder's texts (the "Recorder.*" keys its dialogs ask NeatLoc and the views bind to).
	/// The recorder runs as its own process without DalmeLio's translations, so these are its
	/// English texts; App sets this as the NeatLoc provider.
	/// </summary>
	public sealed class RecorderTexts : ILocalizationProvider
	{
		/// <summary>
		/// The single instance that App sets as the NeatLoc provider.
		/// </summary>
		public static RecorderTexts Instance { get; } = new RecorderTexts();

		/// <summary>
		/// Keys must match what the dialogs and views ask for word for word. A key missing here
		/// gives null. Recorder.Settings.DisplayAuto names the first display choice on the settings
		/// page.
		/// </summary>
		static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
		{
			["Recorder.Title"] = "Screen recorder",
			["Recorder.Record"] = "Record",
			["Recorder.RecordFullScreen"] = "Full screen",
			["Recorder.RecordRegion"] = "Region",
			["Recorder.RecordWindow"] = "Window",
			["Recorder.Stop"] = "Stop",
			["Recorder.Pause"] = "Pause",
			["Recorder.Resume"] = "Resume",
			["Recorder.Settings"] = "Settings",
			["Recorder.Stopping"] = "Finishing the recording...",
			["Recorder.State.Started"] = "Recording started",
			["Recorder.State.Recording"] = "Recording",
			["Recorder.State.Paused"] = "Paused",
			["Recorder.Result.Duration"] = "Duration",
			["Recorder.OpenInDalmelio"] = "Open in DalmeLio",
			["Recorder.QuickShare"] = "Quick share",
			["Recorder.CopyToClipboard"] = "Copy",
			["Recorder.ShowInExplorer"] = "Show in Explorer",
			["Recorder.Discard"] = "Discard",
			["Recorder.New"] = "New recording",
			["Recorder.Settings.Display"] = "Display",
			["Recorder.Settings.DisplayAuto"] = "The display holding this window",
			["Recorder.Settings.Countdown"] = "Countdown (seconds)",
			["Recorder.Settings.MinimizeOnRecord"] = "Minimize when recording starts",
			["Recorder.Settings.RecordAudio"] = "Record audio",
			["Recorder.Settings.Framerate"] = "Frames per second",
			["Recorder.Settings.Quality"] = "Quality",
			["Recorder.Settings.CopyToClipboard"] = "Copy the recording to the clipboard",
			["Recorder.Settings.AutoShare"] = "Quick share the recording when done",
			["Recorder.Settings.StopHotKey"] = "Stop hotkey",
			["Recorder.Settings.PauseHotKey"] = "Pause/resume hotkey",
			["Recorder.Close"] = "Close",
			["Recorder.Error.Init"] = "The recorder could not be set up.",
			["Recorder.Error.DidNotStart"] = "The recording did not start.",
			["Recorder.Error.WmfMissing"] = "Screen recording needs Windows Media Foundation. Install the Media Feature Pack for your edition of Windows.",
			["Recorder.Error.Failed"] = "The recording failed.",
			["Recorder.Error.Generic"] = "Something went wrong.",
		};

		/// <summary>
		/// A null or unknown key gives null instead of throwing.
		/// </summary>
		public string this[string key] => key != null && Texts.TryGetValue(key, out var text) ? text : null;

		/// <summary>
		/// The texts never change, so nothing in this class raises this event.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
