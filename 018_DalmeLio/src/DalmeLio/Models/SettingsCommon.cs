/*
 * Holds general application settings on a SettingsBase subclass, each backed by a nullable or
 * reference field where null means "never set". Most getters use the `field ?? (field = default)`
 * form, which writes the default into the field on first read, while GetValueOrDefault getters
 * return a default without storing it. Setters store the value and call OnPropertyChanged with the
 * property name. Only LastUsedVersion, IsInitialized, LocalAccountOrder, GlobalOpenHotKey and
 * Language skip that call when the value is unchanged.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Models.Notifications;

namespace DalmeLio.Models
{
	public class SettingsCommon : SettingsBase
	{
		bool? _minimizeToTray;
		bool? _autoStart;
		bool? _autoUpdates;
		bool? _showUpdateDetails;
		bool? _addCliToPath;
		bool? _shellIntegrationRemoved;
		bool? _showInOpenWith;
		bool? _openServerLinks;
		bool? _autoChangeTheme;
		bool? _restoreTabsOnStartup;
		int? _localAccountOrder;
		double? _mainWindowLeft;
		double? _mainWindowTop;
		double? _mainWindowWidth;
		double? _mainWindowHeight;
		bool? _mainWindowIsMaximized;
		string _skin;
		bool _isInitialized;
		string _lastUsedVersion;
		string _globalOpenHotKey;
		string _language;

		public string Skin {
			// The first read queries DarkModeDetector and caches "Default Dark" or "Default", so
			// later reads keep that name even if the system theme changes; assigning null makes
			// the next read query again.
			get => _skin ?? (_skin = DarkModeDetector.IsDarkModeEnabled() ? "Default Dark" : "Default");
			set { _skin = value; OnPropertyChanged("Skin"); }
		}

		public string LastUsedVersion {
			get => _lastUsedVersion;
			set {
				if (_lastUsedVersion == value)
					return;
				_lastUsedVersion = value;
				OnPropertyChanged("LastUsedVersion");
			}
		}

		/// <summary>
		/// Although declared bool?, the getter uses GetValueOrDefault and returns false, never
		/// null, while the field is unset; assigning null returns it to that state.
		/// </summary>
		public bool? MinimizeToTray {
			get => _minimizeToTray.GetValueOrDefault();
			set { _minimizeToTray = value; OnPropertyChanged("MinimizeToTray"); }
		}

		public bool AutoStart {
			get => (bool)(_autoStart ?? (_autoStart = false));
			set { _autoStart = value; OnPropertyChanged("AutoStart"); }
		}

		public bool AutoUpdates {
			get => (bool)(_autoUpdates ?? (_autoUpdates = true));
			set { _autoUpdates = value; OnPropertyChanged("AutoUpdates"); }
		}

		public bool ShowUpdateDetails {
			get => (bool)(_showUpdateDetails ?? (_showUpdateDetails = true));
			set { _showUpdateDetails = value; OnPropertyChanged("ShowUpdateDetails"); }
		}

		public bool RestoreTabsOnStartup {
			get => (bool)(_restoreTabsOnStartup ?? (_restoreTabsOnStartup = false));
			set { _restoreTabsOnStartup = value; OnPropertyChanged("RestoreTabsOnStartup"); }
		}

		public bool AutoChangeTheme {
			// Light from 07:00 to 18:59, dark otherwise (InitializeGuiRequestHandler); off by default.
			get => (bool)(_autoChangeTheme ?? (_autoChangeTheme = false));
			set { _autoChangeTheme = value; OnPropertyChanged("AutoChangeTheme"); }
		}

		public bool AddCliToPath {
			get => (bool)(_addCliToPath ?? (_addCliToPath = true));
			set { _addCliToPath = value; OnPropertyChanged("AddCliToPath"); }
		}

		public bool ShellIntegrationRemoved {
			get => _shellIntegrationRemoved.GetValueOrDefault();
			set { _shellIntegrationRemoved = value; OnPropertyChanged("ShellIntegrationRemoved"); }
		}

		public bool ShowInOpenWith {
			// Defaults to true through GetValueOrDefault(true) without storing it, so the field
			// stays null until a value is assigned.
			get => _showInOpenWith.GetValueOrDefault(true);
			set { _showInOpenWith = value; OnPropertyChanged("ShowInOpenWith"); }
		}

		public bool OpenServerLinks {
			get => _openServerLinks.GetValueOrDefault();
			set { _openServerLinks = value; OnPropertyChanged("OpenServerLinks"); }
		}

		/// <summary>
		/// The four window-bounds values and MainWindowIsMaximized have no default and read as null
		/// until assigned, so a saved position can be told apart from one never recorded.
		/// </summary>
		public double? MainWindowLeft {
			get => _mainWindowLeft;
			set { _mainWindowLeft = value; OnPropertyChanged("MainWindowLeft"); }
		}

		public double? MainWindowTop {
			get => _mainWindowTop;
			set { _mainWindowTop = value; OnPropertyChanged("MainWindowTop"); }
		}

		public double? MainWindowWidth {
			get => _mainWindowWidth;
			set { _mainWindowWidth = value; OnPropertyChanged("MainWindowWidth"); }
		}

		public double? MainWindowHeight {
			get => _mainWindowHeight;
			set { _mainWindowHeight = value; OnPropertyChanged("MainWindowHeight"); }
		}

		public bool? MainWindowIsMaximized {
			get => _mainWindowIsMaximized;
			set { _mainWindowIsMaximized = value; OnPropertyChanged("MainWindowIsMaximized"); }
		}

		public bool IsInitialized {
			get => _isInitialized;
			set {
				if (value == _isInitialized)
					return;
				_isInitialized = value;
				OnPropertyChanged("IsInitialized");
			}
		}
		public int LocalAccountOrder {
			get => _localAccountOrder ?? (int)(_localAccountOrder = 0);
			set {
				// Compares against the getter, not the field, so on a fresh instance setting 0
				// makes the getter store 0, the values match, and no notification is raised.
				if (value == LocalAccountOrder)
					return;

				_localAccountOrder = value;
				OnPropertyChanged("LocalAccountOrder");
			}
		}

		public string GlobalOpenHotKey {
			get => _globalOpenHotKey ?? (_globalOpenHotKey = "Shift+QuoteLeft");
			set {
				// Compares with the field, so assigning "Shift+QuoteLeft" before any read still
				// notifies, because the field is null until the getter first stores the default.
				if (value == _globalOpenHotKey)
					return;

				_globalOpenHotKey = value;
				OnPropertyChanged(nameof(GlobalOpenHotKey));
			}
		}

		public string Language {
			get => _language ?? (_language = "en");
			set {
				if (value == _language)
					return;

				_language = value;
				OnPropertyChanged(nameof(Language));
			}
		}
	}
}
