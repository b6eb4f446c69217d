using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using NAS.Models;
using Newtonsoft.Json;

namespace NAS
{
    /// <summary>
    /// A network share (NAS) as a storage account: its address (\\server\share) and the log-on
    /// used for it. For standard log-ons Domain holds the workgroup.
    /// </summary>
    [Serializable]
    [Group("")]
    public class Account : PasswordAuthAccountBase
    {
        public override string ProviderDisplayName => "NAS";

        [JsonProperty("Address")]
        public string Address { get; set; }

        [JsonProperty("Domain")]
        public string Domain { get; set; }

        [JsonProperty("AuthType")]
        public AuthType AuthType { get; set; }
    }
}
