/*
 * Deserialisation model for a Telegram message. It links the sender (From), the Chat, the raw text
 * and its formatting Entities, and it is carried inside each update Result.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DalmeLio.Core.Models.Telegram
{
    public class Message
    {
        #region Private
        private long _messageId;
        private From _from;
        private Chat _chat;
        private long _date;
        private string _text;
        private IList<Entity> _entities;
        #endregion

        public Message()
        {
        }

        [JsonProperty("message_id")]
        public long MessageId { get => _messageId; set => _messageId = value; }

        [JsonProperty("from")]
        public From From { get => _from; set => _from = value; }

        [JsonProperty("chat")]
        public Chat Chat { get => _chat; set => _chat = value; }

        /// <summary>
        /// This is a Unix timestamp in seconds, kept as a raw long with no conversion to DateTime
        /// here.
        /// </summary>
        [JsonProperty("date")]
        public long Date { get => _date; set => _date = value; }

        [JsonProperty("text")]
        public string Text { get => _text; set => _text = value; }

        /// <summary>
        /// This stays null when the JSON has no entities key, so callers must check before
        /// iterating.
        /// </summary>
        [JsonProperty("entities")]
        public IList<Entity> Entities { get => _entities; set => _entities = value; }
    }
}
