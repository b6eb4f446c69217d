using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace Box
{
    /// <summary>
    /// A Box account signed in with OAuth (the add-account wizard's default OAuth page).
    /// </summary>
    [Serializable]
    [SignUpUrl("https://www.box.com", "Box")]
    [Order(4), Group("Cloud Storage")]
    public class Account : OAuthAccountBase
    {
        public override string ProviderDisplayName => "Box";

        /// <summary>
        /// Largest file the account may upload, in bytes, read from the user's profile at sign-in.
        /// </summary>
        public long MaxUploadSize { get; set; }
    }
}
