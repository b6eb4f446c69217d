using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Recording.Misc;
using DalmeLio.Recording.Models;
using NeatView.Misc;
using NeatView.ViewModels;
using ScreenRecorderLib;

namespace DalmeLio.Recording.ViewModels
{
	/// <summary>
	/// The recorder's settings page, shown over the recorder (MainDialogViewModel.ShowSettingsCommand).
	/// Changes go to the settings at once and are saved when the page closes.
	/// </summary>
	public class SettingsDialogViewModel : DialogViewModel<Views.SettingsDialog>
	{
		/// <summary>
		/// Every setter writes to this object at once, so changes apply before the page is saved.
		/// </summary>
		readonly SettingsModel _settings;

		public SettingsDialogViewModel(SettingsModel settings)
		{
			_settings = settings;
			// The first entry (no device name) records the display holding the recorder window.
			Displays = new List<DisplayOption> { new DisplayOption(NeatLoc.Get("Recorder.Settings.DisplayAuto"), null) };
			// If the displays cannot be listed, only the automatic entry remains. The list is
			// never empty, so Displays[0] always exists.
			try
			{
				// A display with no friendly name is shown by its device name.
				Displays.AddRange(Recorder.GetDisplays().Select(d => new DisplayOption(d.FriendlyName ?? d.DeviceName, d.DeviceName)));
			}
			catch (Exception e)
			{
				RecorderLog.Write("Could not list the displays: " + e.Message);
			}
		}

		public override string Title => NeatLoc.Get("Recorder.Settings");

		public List<DisplayOption> Displays { get; }

		public DisplayOption SelectedDisplay
		{
			// A stored display that is no longer listed shows as the automatic entry. The stored
			// value stays until another choice is made.
			get => Displays.FirstOrDefault(d => d.DeviceName == _settings.Display) ?? Displays[0];
			set
			{
				// A null choice is stored as null, which means the automatic display.
				_settings.Display = value?.DeviceName;
				RaisePropertyChanged(nameof(SelectedDisplay));
			}
		}

		public List<int> Framerates { get; } = new List<int> { 15, 24, 30, 60 };

		public int Framerate
		{
			get => _settings.Framerate;
			set { _settings.Framerate = value; RaisePropertyChanged(nameof(Framerate)); }
		}

		public int Quality
		{
			get => _settings.Quality;
			// Kept within 1..100: 150 becomes 100 and 0 becomes 1.
			set { _settings.Quality = Math.Max(1, Math.Min(100, value)); RaisePropertyChanged(nameof(Quality)); }
		}

		public int CountdownSeconds
		{
			get => _settings.CountdownSeconds;
			// Never below zero: -5 becomes 0.
			set { _settings.CountdownSeconds = Math.Max(0, value); RaisePropertyChanged(nameof(CountdownSeconds)); }
		}

		public bool MinimizeOnRecord
		{
			get => _settings.MinimizeOnRecord;
			set { _settings.MinimizeOnRecord = value; RaisePropertyChanged(nameof(MinimizeOnRecord)); }
		}

		public bool RecordAudio
		{
			get => _settings.RecordAudio;
			set { _settings.RecordAudio = value; RaisePropertyChanged(nameof(RecordAudio)); }
		}

		public bool CopyToClipboard
		{
			get => _settings.CopyToClipboard;
			set { _settings.CopyToClipboard = value; RaisePropertyChanged(nameof(CopyToClipboard)); }
		}

		public bool AutoShare
		{
			get => _settings.AutoShare;
			set { _settings.AutoShare = value; RaisePropertyChanged(nameof(AutoShare)); }
		}

		public string StopHotKey
		{
			get => _settings.StopHotKey;
			set { _settings.StopHotKey = value; RaisePropertyChanged(nameof(StopHotKey)); }
		}

		public string PauseHotKey
		{
			get => _settings.PauseHotKey;
			set { _settings.PauseHotKey = value; RaisePropertyChanged(nameof(PauseHotKey)); }
		}

		/// <summary>
		/// The close goes ahead even when saving fails; the failure is only logged.
		/// </summary>
		protected override Task OnClosing(CancelEventArgs args)
		{
			try
			{
				Misc.Settings.Save();
			}
			catch (Exception e)
			{
				RecorderLog.Write("Could not save the settings: " + e.Message);
			}
			return base.OnClosing(args);
		}

		public class DisplayOption
		{
			public DisplayOption(string name, string deviceName)
			{
				Name = name;
				DeviceName = deviceName;
			}

			public string Name { get; }

			/// <summary>Null for "the display holding the recorder window".</summary>
			public string DeviceName { get; }

			/// <summary>
			/// The text a list shows for this choice.
			/// </summary>
			public override string ToString() => Name;
		}
	}
}
