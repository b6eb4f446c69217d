/*
 * Envelope for the Telegram getMe reply: an Ok flag plus a Result with the bot's names. Result
 * stays null if the JSON has no result key.
 */
using Newtonsoft.Json;

namespace DalmeLio.Core.Models.Telegram
{
    public class GetMeResponse
    {
        #region Private
        private bool _ok;
        private GetMeResult _result;
        #endregion

        public GetMeResponse()
        {
        }

        [JsonProperty("ok")]
        public bool Ok { get => _ok; set => _ok = value; }

        [JsonProperty("result")]
        public GetMeResult Result { get => _result; set => _result = value; }
    }
}
