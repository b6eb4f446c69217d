using System;
using DalmeLio.Core.Base;

namespace OwnCloud
{
    /// <summary>
    /// An account on an ownCloud server: its address, user name and password, as the provider's
    /// details view model (FileEntryViewModel) reads them. The tree holds no Api, sign-in page or
    /// transfer code for ownCloud, so the type is abstract: the plug-in loader, which takes only
    /// concrete account types, offers no ownCloud account that could not connect.
    /// </summary>
    [Serializable]
    public abstract class Account : PasswordAuthAccountBase
    {
        public override string ProviderDisplayName => "ownCloud";

        /// <summary>Address of the ownCloud server.</summary>
        public string Host { get; set; }
    }
}
