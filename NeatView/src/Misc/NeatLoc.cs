using System;
using System.ComponentModel;

namespace NeatView.Misc
{
    /// <summary>The translations NeatView and its hosts use: the provider the application sets.</summary>
    public static class NeatLoc
    {
        private static ILocalizationProvider _provider;

        public static ILocalizationProvider Provider => _provider;

        /// <summary>Raised when the provider or its language changes.</summary>
        public static event EventHandler LanguageChanged;

        public static void Set(ILocalizationProvider provider)
        {
            if (_provider != null)
                _provider.PropertyChanged -= OnProviderChanged;

            _provider = provider;

            if (_provider != null)
                _provider.PropertyChanged += OnProviderChanged;

            LanguageChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>The text for key; the key itself when there is no provider or no translation.</summary>
        public static string Get(string key)
        {
            if (key == null)
                return null;
            var text = _provider?[key];
            return string.IsNullOrEmpty(text) ? key : text;
        }

        private static void OnProviderChanged(object sender, PropertyChangedEventArgs e)
        {
            LanguageChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
