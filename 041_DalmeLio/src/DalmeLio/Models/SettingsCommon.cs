/*
 * Holds general app preferences, such as theme, tray, startup, update, window geometry, hotkey and
 * language, as change-notifying properties. Most getters fill in a default on first read by
 * storing it in the backing field without raising PropertyChanged, so a default becomes a real
 * value only once something is assigned. Setters raise PropertyChanged, and SettingsService
 * listens to that event to write the whole object back to the database.
 */
using DalmeLio.Core.Models;
using NeatView.Misc;

#pragma warning disable 1591

namespace DalmeLio.Models
{
    public class SettingsCommon : SettingsBase
    {
        private bool? _minimizeToTray;
        private bool? _autoStart;
        private bool? _autoUpdates;
        private bool? _showUpdateDetails;
        private bool? _autoChangeTheme;
        private bool? _restoreTabsOnStartup;
        private int? _localAccountOrder;
        private double? _mainWindowLeft;
        private double? _mainWindowTop;
        private double? _mainWindowWidth;
        private double? _mainWindowHeight;
        private bool? _mainWindowIsMaximized;
        private string _skin;
        private bool _isInitialized;
        private string _lastUsedVersion;
        private string _globalOpenHotKey;
        private string _language;

        #region Properties
        public string Skin
        {
            // On first read the theme is taken from the system light/dark state and cached. Later
            // changes to the system theme leave it as it is until Skin is assigned.
            get => _skin ?? (_skin = ThemeDetector.IsLightThemeEnabled() ? ThemeStorage.WhiteThemeName : ThemeStorage.OriginalThemeName);
            set
            {
                _skin = value;
                OnPropertyChanged();
            }
        }

        public string LastUsedVersion
        {
            get => _lastUsedVersion;
            set
            {
                if (_lastUsedVersion == value)
                    return;

                _lastUsedVersion = value;
                OnPropertyChanged();
            }
        }

        public bool? MinimizeToTray
        {
            // Unlike the other flags, the false default is returned but not stored, so the field
            // stays null until it is set.
            get => _minimizeToTray ?? false;
            set
            {
                _minimizeToTray = value;
                OnPropertyChanged();
            }
        }

        public bool AutoStart
        {
            // Writes the false default into the field on first read so later reads skip the
            // fallback. No change notification fires for it.
            get => _autoStart ?? (_autoStart = false).Value;
            set
            {
                _autoStart = value;
                OnPropertyChanged();
            }
        }

        public bool AutoUpdates
        {
            get => _autoUpdates ?? (_autoUpdates = true).Value;
            set
            {
                _autoUpdates = value;
                OnPropertyChanged();
            }
        }

        public bool ShowUpdateDetails
        {
            get => _showUpdateDetails ?? (_showUpdateDetails = true).Value;
            set
            {
                _showUpdateDetails = value;
                OnPropertyChanged();
            }
        }

        public bool AutoChangeTheme
        {
            get => _autoChangeTheme ?? (_autoChangeTheme = false).Value;
            set
            {
                _autoChangeTheme = value;
                OnPropertyChanged();
            }
        }

        public bool RestoreTabsOnStartup
        {
            get => _restoreTabsOnStartup ?? (_restoreTabsOnStartup = false).Value;
            set
            {
                _restoreTabsOnStartup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null position or size means no geometry has been saved yet.
        /// </summary>
        public double? MainWindowLeft
        {
            get => _mainWindowLeft;
            set
            {
                _mainWindowLeft = value;
                OnPropertyChanged();
            }
        }

        public double? MainWindowTop
        {
            get => _mainWindowTop;
            set
            {
                _mainWindowTop = value;
                OnPropertyChanged();
            }
        }

        public double? MainWindowWidth
        {
            get => _mainWindowWidth;
            set
            {
                _mainWindowWidth = value;
                OnPropertyChanged();
            }
        }

        public double? MainWindowHeight
        {
            get => _mainWindowHeight;
            set
            {
                _mainWindowHeight = value;
                OnPropertyChanged();
            }
        }

        public bool? MainWindowIsMaximized
        {
            get => _mainWindowIsMaximized;
            set
            {
                _mainWindowIsMaximized = value;
                OnPropertyChanged();
            }
        }

        public bool IsInitialized
        {
            get => _isInitialized;
            set
            {
                // Reassigning the current value returns early, so no notification or database
                // write happens.
                if (value == _isInitialized)
                    return;
                _isInitialized = value;
                OnPropertyChanged();
            }
        }

        public int LocalAccountOrder
        {
            get => _localAccountOrder ?? (_localAccountOrder = 0).Value;
            set
            {
                // Compares against the getter, which treats an unset field as 0. Assigning 0 to a
                // fresh instance therefore returns early, although the getter has already stored
                // 0.
                if (value == LocalAccountOrder)
                    return;

                _localAccountOrder = value;
                OnPropertyChanged();
            }
        }

        public string GlobalOpenHotKey
        {
            get => _globalOpenHotKey ?? (_globalOpenHotKey = "Ctrl+Shift+F");
            set
            {
                // Compares against the raw field, not the default. Assigning "Ctrl+Shift+F" before
                // the getter has run still notifies, because the field is still null.
                if (value == _globalOpenHotKey)
                    return;

                _globalOpenHotKey = value;
                OnPropertyChanged();
            }
        }

        public string Language
        {
            // "System" is the stored default returned until a language is chosen.
            get => _language ?? (_language = "System");
            set
            {
                if (value == _language)
                    return;
                _language = value;
                OnPropertyChanged();
            }
        } 
        #endregion
    }
}
