using System.Collections.Generic;
using System.ComponentModel;

namespace DalmeLio.Core.Localization
{
    public interface ILocalizationService : INotifyPropertyChanged
    {
        /// <summary>
        /// The text of a key in the current language, or the key in brackets when it has none.
        /// </summary>
        string this[string key] { get; }

        string Get(string key, params object[] args);

        string CurrentLanguage { get; }

        IReadOnlyList<LanguageInfo> AvailableLanguages { get; }

        void SetLanguage(string languageCode);
    }
}
