/*
 * One update from getUpdates. Only update_id and message are mapped, so Message is null for
 * updates of any other kind.
 */
using Newtonsoft.Json;

namespace DalmeLio.Core.Models.Telegram
{
    public class Result
    {
        #region Private
        private long _updateId;
        private Message _message;
        #endregion

        public Result()
        {
        }

        [JsonProperty("update_id")]
        public long UpdateId { get => _updateId; set => _updateId = value; }

        [JsonProperty("message")]
        public Message Message { get => _message; set => _message = value; }
    }
}
