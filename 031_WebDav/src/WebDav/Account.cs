using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using Newtonsoft.Json;
using WebDav.Models;

namespace WebDav
{
    /// <summary>
    /// A WebDAV server: its address (the root folder, e.g. "http://host:8080/dav") and how to sign
    /// in to it.
    /// </summary>
    [Serializable]
    [Group("")]
    public class Account : PasswordAuthAccountBase
    {
        public override string ProviderDisplayName => "WebDAV";

        /// <summary>
        /// Address of the server's root folder, with scheme.
        /// </summary>
        [JsonProperty("Host")]
        public string Host { get; set; }

        [JsonProperty("AuthType")]
        public AuthType AuthType { get; set; }
    }
}
