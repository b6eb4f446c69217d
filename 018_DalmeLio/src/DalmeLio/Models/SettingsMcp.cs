/*
 * Holds three MCP settings: Enabled and WriteEnabled default to false and AllowLocalFiles to true,
 * each stored on first read, and every setter notifies.
 */
using DalmeLio.Core.Models;

namespace DalmeLio.Models
{
	public class SettingsMcp : SettingsBase
	{
		bool? _enabled;
		bool? _writeEnabled;
		bool? _allowLocalFiles;

		public bool Enabled {
			get => (bool)(_enabled ?? (_enabled = false));
			set { _enabled = value; OnPropertyChanged(nameof(Enabled)); }
		}

		public bool WriteEnabled {
			get => (bool)(_writeEnabled ?? (_writeEnabled = false));
			set { _writeEnabled = value; OnPropertyChanged(nameof(WriteEnabled)); }
		}

		public bool AllowLocalFiles {
			get => (bool)(_allowLocalFiles ?? (_allowLocalFiles = true));
			set { _allowLocalFiles = value; OnPropertyChanged(nameof(AllowLocalFiles)); }
		}
	}
}
