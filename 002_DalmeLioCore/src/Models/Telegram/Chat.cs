/*
 * Deserialisation model for a chat object in Telegram Bot API JSON. Newtonsoft JsonProperty
 * attributes map snake_case keys such as first_name onto the properties.
 */
using System;
using Newtonsoft.Json;

namespace DalmeLio.Core.Models.Telegram
{
    public class Chat
    {
        #region Private
        private long _id;
        private string _username;
        private string _firstName;
        private string _type;
        #endregion

        public Chat()
        {
        }

        /// <summary>
        /// This is long because Telegram chat ids can exceed the 32-bit range.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get => _id; set => _id = value; }

        [JsonProperty("first_name")]
        public string FirstName { get => _firstName; set => _firstName = value; }

        [JsonProperty("username")]
        public string Username { get => _username; set => _username = value; }

        /// <summary>
        /// The type is kept as a raw string and never checked against known values.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get => _type; set => _type = value; }
    }
}
