using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace SeaFile
{
    /// <summary>
    /// An account on a Seafile server: the server address, user name and password; the Api signs
    /// in with them and keeps the token it gets with the account.
    /// </summary>
    [Serializable]
    [SignUpUrl("https://www.seafile.com", "Seafile")]
    [Order(12), Group("Cloud Storage")]
    public class Account : PasswordAuthAccountBase
    {
        public override string ProviderDisplayName => "Seafile";

        /// <summary>Address of the Seafile server, e.g. "https://seafile.example.com".</summary>
        public string Host { get; set; }

        /// <summary>API token from the last sign-in; null until then.</summary>
        public string AuthToken { get; set; }
    }
}
