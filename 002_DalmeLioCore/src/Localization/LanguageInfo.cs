/*
 * Immutable record of a language's code, native name and country code; ToString returns the native
 * name, so lists bound to these objects display that name.
 */
namespace DalmeLio.Core.Localization
{
    public class LanguageInfo
    {
        private readonly string _code;
        private readonly string _nativeName;
        private readonly string _countryCode;

        public LanguageInfo(string code, string nativeName, string countryCode)
        {
            this._code = code;
            this._nativeName = nativeName;
            this._countryCode = countryCode;
        }

        public string Code => _code;
        public string NativeName => _nativeName;
        public string CountryCode => _countryCode;

        public override string ToString()
        {
            return _nativeName;
        }

    }
}
