/*
 * Envelope for the Telegram getUpdates reply: an Ok flag and a list of updates. The list stays
 * null if the JSON has no result key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalmeLio.Core.Models.Telegram
{
    public class GetUpdatesResponse
    {
        #region Private
        private bool _ok;
        private IList<Result> _result;
        #endregion

        public GetUpdatesResponse()
        {
        }

        [JsonProperty("ok")]
        public bool Ok { get => _ok; set => _ok = value; }

        [JsonProperty("result")]
        public IList<Result> Result { get => _result; set => _result = value; }
    }
}
