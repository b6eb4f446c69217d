/*
 * Deserialisation model for the sender of a Telegram message, mapping the API's snake_case keys
 * onto properties.
 */
using Newtonsoft.Json;

namespace DalmeLio.Core.Models.Telegram
{
    public class From
    {
        #region Private
        private long _id;
        private bool _isBot;
        private string _firstName;
        private string _username;
        private string _languageCode;
        #endregion

        public From()
        {
        }

        [JsonProperty("id")]
        public long Id { get => _id; set => _id = value; }

        /// <summary>
        /// If the JSON has no is_bot key, this stays false, because Newtonsoft leaves missing
        /// members at their default values.
        /// </summary>
        [JsonProperty("is_bot")]
        public bool IsBot { get => _isBot; set => _isBot = value; }

        [JsonProperty("first_name")]
        public string FirstName { get => _firstName; set => _firstName = value; }

        [JsonProperty("username")]
        public string Username { get => _username; set => _username = value; }

        /// <summary>
        /// If language_code is absent from the JSON, this stays null, so callers must allow for
        /// that.
        /// </summary>
        [JsonProperty("language_code")]
        public string LanguageCode { get => _languageCode; set => _languageCode = value; }
    }
}
