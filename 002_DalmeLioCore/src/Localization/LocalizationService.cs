/*
 * Looks up localized texts per language from JSON files in one folder, reading a language's file
 * only on its first lookup and keeping the result. The indexer tries the current language, then
 * English, then gives the key in brackets; Get formats that text with its arguments. SetLanguage
 * only switches the code and raises change events, so the next lookup loads the new file. The
 * language list comes from the folder's file names plus English.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace DalmeLio.Core.Localization
{
    /// <summary>
    /// Reads the texts of each language from Languages/&lt;code&gt;.json beside the program
    /// (a flat object of key to text). A key the current language lacks falls back to English,
    /// then to the key in brackets.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        public const string DefaultLanguage = "en";

        private readonly string _folder;
        /// <summary>
        /// Keyed case-insensitively, so "EN" and "en" share one loaded map.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private string _currentLanguage = DefaultLanguage;

        public LocalizationService()
            : this(Path.Combine(AppContext.BaseDirectory, "Languages"))
        {
        }

        public LocalizationService(string folder)
        {
            _folder = folder;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string this[string key] => Lookup(_currentLanguage, key) ?? Lookup(DefaultLanguage, key) ?? "[" + key + "]";

        public string Get(string key, params object[] args)
        {
            var text = this[key];
            // Without arguments the text is returned as is, so braces in it never reach
            // string.Format.
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        public string CurrentLanguage => _currentLanguage;

        public IReadOnlyList<LanguageInfo> AvailableLanguages
        {
            get
            {
                var codes = Directory.Exists(_folder)
                    ? Directory.GetFiles(_folder, "*.json").Select(Path.GetFileNameWithoutExtension)
                    : Enumerable.Empty<string>();
                // English is listed even without en.json; Distinct keeps a single entry when the
                // folder also has that file in any letter case.
                return codes.Append(DefaultLanguage)
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .Select(ToLanguageInfo)
                            .ToList();
            }
        }

        public void SetLanguage(string languageCode)
        {
            // A null or empty code falls back to English.
            _currentLanguage = string.IsNullOrEmpty(languageCode) ? DefaultLanguage : languageCode;
            // "Item[]" is the name WPF bindings on an indexer listen for, so every bound text
            // refreshes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
        }

        private string Lookup(string language, string key)
        {
            // A null key finds nothing, so the indexer returns "[]".
            if (key == null)
                return null;

            // A missing file is cached as an empty map, so the disk is checked once per language
            // and its lookups fall through to English.
            if (!_texts.TryGetValue(language, out var texts))
            {
                var file = Path.Combine(_folder, language + ".json");
                texts = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
                _texts[language] = texts;
            }

            return texts.TryGetValue(key, out var text) ? text : null;
        }

        private static LanguageInfo ToLanguageInfo(string code)
        {
            try
            {
                var culture = System.Globalization.CultureInfo.GetCultureInfo(code);
                // The part after the first hyphen becomes the region: "pt-BR" gives "br", "de"
                // gives "de".
                var region = code.Contains('-') ? code.Substring(code.IndexOf('-') + 1) : code;
                return new LanguageInfo(code, culture.NativeName, region.ToLowerInvariant());
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                // An unknown code is shown as its own name and region.
                return new LanguageInfo(code, code, code);
            }
        }
    }

    /// <summary>
    /// The service in use before a language is set: English texts only.
    /// </summary>
    internal sealed class SingleLanguageLocalizationService : LocalizationService
    {
    }
}
