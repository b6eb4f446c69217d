/*
 * Deserialisation model for one formatting entity in a Telegram message, given as a typed span of
 * the text.
 */
using System;
using Newtonsoft.Json;

namespace DalmeLio.Core.Models.Telegram
{
    public class Entity
    {
        #region Private
        private long _offset;
        private long _length;
        private string _type;
        #endregion

        public Entity()
        {
        }

        /// <summary>
        /// Offset and Length locate the span within the message text. Nothing here checks that they
        /// fit inside it.
        /// </summary>
        [JsonProperty("offset")]
        public long Offset { get => _offset; set => _offset = value; }

        [JsonProperty("length")]
        public long Length { get => _length; set => _length = value; }

        [JsonProperty("type")]
        public string Type { get => _type; set => _type = value; }
    }
}
