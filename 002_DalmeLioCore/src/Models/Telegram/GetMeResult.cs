/*
 * Bot identity returned by getMe. Only the first name and username are mapped, and all other keys
 * are ignored.
 */
using Newtonsoft.Json;

namespace DalmeLio.Core.Models.Telegram
{
    public class GetMeResult
    {
        #region Private
        private string _firstName;
        private string _username;
        #endregion

        public GetMeResult()
        {
        }

        [JsonProperty("first_name")]
        public string FirstName { get => _firstName; set => _firstName = value; }

        /// <summary>
        /// The mapping follows the attribute, not the property name, so the JSON key "username"
        /// fills UserName.
        /// </summary>
        [JsonProperty("username")]
        public string UserName { get => _username; set => _username = value; }
    }
}
