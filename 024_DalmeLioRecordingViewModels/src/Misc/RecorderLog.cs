using System;
using System.IO;

namespace DalmeLio.Recording.Misc
{
	/// <summary>
	/// The recorder's log (recorder.log in its data folder): things worth knowing that are no error
	/// for the user, e.g. a hotkey another application owns. Writing never throws.
	/// </summary>
	public static class RecorderLog
	{
		static readonly object Sync = new object();

		/// <summary>The recorder's data folder, beside DalmeLio's own user data.</summary>
		public static string DataFolder { get; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalmeLio", "UserData", "Recorder");

		public static string FilePath { get; set; } = Path.Combine(DataFolder, "recorder.log");

		public static void Write(string message)
		{
			try
			{
				lock (Sync)
				{
					var folder = Path.GetDirectoryName(FilePath);
					if (!string.IsNullOrEmpty(folder))
						Directory.CreateDirectory(folder);
					File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
				}
			}
			catch (Exception)
			{ }
		}
	}
}
