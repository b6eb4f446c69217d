using DalmeLio.Core.Models;

namespace DalmeLio.Models
{
	/// <summary>
	/// Global hotkeys of a capture tool: one to open it and one per capture mode. An empty value
	/// means no hotkey; the hotkeys page checks new gestures against these for clashes.
	/// </summary>
	public abstract class SettingsCaptureToolHotkeys : SettingsBase
	{
		private string _globalHotKey;
		private string _fullScreenHotKey;
		private string _regionHotKey;
		private string _windowHotKey;

		public string GlobalHotKey {
			get => _globalHotKey;
			set {
				if (value == _globalHotKey)
					return;

				_globalHotKey = value;
				OnPropertyChanged(nameof(GlobalHotKey));
			}
		}

		public string FullScreenHotKey {
			get => _fullScreenHotKey;
			set {
				if (value == _fullScreenHotKey)
					return;

				_fullScreenHotKey = value;
				OnPropertyChanged(nameof(FullScreenHotKey));
			}
		}

		public string RegionHotKey {
			get => _regionHotKey;
			set {
				if (value == _regionHotKey)
					return;

				_regionHotKey = value;
				OnPropertyChanged(nameof(RegionHotKey));
			}
		}

		public string WindowHotKey {
			get => _windowHotKey;
			set {
				if (value == _windowHotKey)
					return;

				_windowHotKey = value;
				OnPropertyChanged(nameof(WindowHotKey));
			}
		}
	}
}
