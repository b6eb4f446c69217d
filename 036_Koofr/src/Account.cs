using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace Koofr
{
    /// <summary>
    /// A Koofr account signed in with the user's e-mail and an app password (HTTP Basic on every
    /// request). The files live in one mount; its ID is looked up once and kept with the account.
    /// </summary>
    [Serializable]
    [SignUpUrl("https://app.koofr.net/signup", "Koofr")]
    [Order(10), Group("Cloud Storage")]
    public class Account : PasswordAuthAccountBase
    {
        public override string ProviderDisplayName => "Koofr";

        /// <summary>ID of the mount the account's files are in (the primary mount).</summary>
        public string MountId { get; set; }
    }
}
