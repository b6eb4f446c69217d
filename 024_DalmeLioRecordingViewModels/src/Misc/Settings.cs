using System;
using System.IO;
using DalmeLio.Recording.Models;
using Newtonsoft.Json;

namespace DalmeLio.Recording.Misc
{
	/// <summary>
	/// The recorder's settings file: read once on first use, written on Save (when the recorder
	/// closes or the settings page is closed). A missing or unreadable file gives the defaults.
	/// </summary>
	public static class Settings
	{
		static readonly object Sync = new object();
		static SettingsModel _current;

		/// <summary>The settings file (settings.json in the recorder's data folder).</summary>
		public static string FilePath { get; set; } = Path.Combine(RecorderLog.DataFolder, "settings.json");

		public static SettingsModel Get()
		{
			lock (Sync)
			{
				if (_current != null)
					return _current;
				try
				{
					if (File.Exists(FilePath))
						_current = JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(FilePath));
				}
				catch (Exception e)
				{
					RecorderLog.Write("Could not read the settings: " + e.Message);
				}
				return _current ?? (_current = new SettingsModel());
			}
		}

		public static void Save()
		{
			lock (Sync)
			{
				if (_current == null)
					return;
				var folder = Path.GetDirectoryName(FilePath);
				if (!string.IsNullOrEmpty(folder))
					Directory.CreateDirectory(folder);
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(_current, Formatting.Indented));
			}
		}
	}
}
