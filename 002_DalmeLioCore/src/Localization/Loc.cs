using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DalmeLio.Core.Base;

namespace DalmeLio.Core.Localization
{
    public static partial class Loc
    {
        private static CultureInfo _osCulture;
        private static readonly ILocalizationService _capturingProvider = new CapturingLocalizationService();

        public static void CaptureOsCulture()
        {
            // Must run before the UI culture is changed, or DetectOsLanguage sees the app's choice
            // instead.
            _osCulture = CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Always the same wrapper, so bindings made early follow later Set calls.
        /// </summary>
        public static ILocalizationService Current => _capturingProvider;

        public static void Set(ILocalizationService service)
        {
            ((CapturingLocalizationService)Current).Inner = service;
        }

        public static string Get(string key) => Current[key];

        public static string Get(string key, params object[] args) => Current.Get(key, args);

        /// <summary>
        /// Retrieves a counted phrase under the plural form of the current language.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static string GetCount(string key, int count)
        {
            string suffix = PluralForm(Current.CurrentLanguage, count);

            if (suffix != null)
            {
                // Plural keys are the base key plus "_one" or "_few"; other counts use the base
                // key.
                string inflected = Current[key + "_" + suffix];

                // If the resource key is missing, the key itself is returned
                // wrapped in brackets. Detect that and use the default phrasing instead of
                // showing the raw key.

                if (!(inflected.StartsWith("[", System.StringComparison.Ordinal) &&
                      inflected.EndsWith("]", System.StringComparison.Ordinal)))
                {
                    // Formats with the count as argument 0.
                    return string.Format(inflected, count);
                }
            }

            return Current.Get(key, count);
        }

        /// <summary>
        /// Plural form suffix for the specified count under a recognized language,
        /// or <see langword="null"/> if the default phrasing applies.
        /// </summary>
        /// <param name="language"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static string PluralForm(string language, int n)
        {
            // e.g. n=22 gives m10 2 and m100 22, so "few"; n=12 is not "few" because m100 is in 12
            // to 14.
            int m10 = n % 10;
            int m100 = n % 100;
            bool few = m10 >= 2 && m10 <= 4 && (m100 < 12 || m100 > 14);
            switch (language)
            {
                case "ru":
                case "uk":
                    return m10 == 1 && m100 != 11 ? "one" : (few ? "few" : null);
                case "pl":
                    return n == 1 ? "one" : (few ? "few" : null);
                case "lt":
                    return n == 1 ? "one" : (n >= 2 && n <= 4 ? "few" : null);
                case "lv":
                    // Latvian treats 0 and 2 to 19 in the last two digits as "few".
                    return n == 1 ? "one" : (n == 0 || (m100 >= 2 && m100 <= 19) ? "few" : null);
                default:
                    return null;
            }
        }

        public static CultureInfo Culture
        {
            get
            {
                string lang = Current.CurrentLanguage;
                if (string.IsNullOrEmpty(lang))
                {
                    // Falls back to the OS formatting culture when no language is set or it is not
                    // recognised.
                    return CultureInfo.CurrentCulture;
                }

                try
                {
                    return CultureInfo.GetCultureInfo(lang);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.CurrentCulture;
                }
            }
        }

        /// <summary>
        /// Returns the most suited curated language code based on the OS,
        /// or null if that's not a good match, i.e. keep the default.
        /// </summary>
        /// <returns></returns>
        public static string DetectOsLanguage()
        {
            var osCulture = _osCulture;

            if (osCulture == null)
            {
                return null;
            }

            if (osCulture == null || string.IsNullOrEmpty(osCulture.Name))
            {
                return null;
            }

            if (osCulture.TwoLetterISOLanguageName == "")
            {
                return null;
            }

            var curatedLanguages = Current.AvailableLanguages;

            // 1st: exact match on culture name, e.g. pt-BR → pt-BR.

            var exact = System.Linq.Enumerable.FirstOrDefault(curatedLanguages, language => string.Equals(language.Code, osCulture.Name, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
            {
                return exact.Code;
            }

            // 2nd: match on the neutral ISO language, e.g. sr-Latn-RS → sr.

            string neutral = osCulture.TwoLetterISOLanguageName;
            var byNeutral = System.Linq.Enumerable.FirstOrDefault(curatedLanguages, language => string.Equals(language.Code, neutral, StringComparison.OrdinalIgnoreCase));
            if (byNeutral != null)
            {
                return byNeutral.Code;
            }

            // 3rd: single-region fallback, e.g. zh → zh-CN.

            var byRegion = System.Linq.Enumerable.Where(curatedLanguages, language => language.Code.StartsWith(neutral + "-", StringComparison.OrdinalIgnoreCase)).ToList();
            // Used only when exactly one regional variant exists, to avoid guessing between
            // several.
            if (byRegion.Count == 1)
            {
                return byRegion[0].Code;
            }

            return null;
        }

        /// <summary>
        /// Forwards to an inner service that can be swapped on demand.
        /// </summary>
        private sealed partial class CapturingLocalizationService : ILocalizationService, INotifyPropertyChanged
        {
            private ILocalizationService _inner = new SingleLanguageLocalizationService();
            private PropertyChangedEventHandler _changed;

            public ILocalizationService Inner
            {
                get
                {
                    return _inner;
                }

                set
                {
                    if (_inner != null)
                    {
                        _inner.PropertyChanged -= OnInnerChanged;
                    }

                    // Null restores the single-language service, so _inner is never null.
                    _inner = value ?? new SingleLanguageLocalizationService();
                    _inner.PropertyChanged += OnInnerChanged;

                    // "Item[]" makes WPF refresh every indexer binding, so all text updates on a
                    // language switch.
                    _changed?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
                    _changed?.Invoke(this, new PropertyChangedEventArgs("CurrentLanguage"));
                    _changed?.Invoke(this, new PropertyChangedEventArgs("AvailableLanguages"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged
            {
                add { _changed += value; }
                remove { _changed -= value; }
            }

            public string this[string key] => _inner[key];

            public string Get(string key, params object[] args) => _inner.Get(key, args);

            public string CurrentLanguage => _inner.CurrentLanguage;

            public IReadOnlyList<LanguageInfo> AvailableLanguages => _inner.AvailableLanguages;

            public void SetLanguage(string languageCode) => _inner.SetLanguage(languageCode);
        }
    }
}
