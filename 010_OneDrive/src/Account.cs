using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using OneDrive.Models;

namespace OneDrive
{
    /// <summary>
    /// A OneDrive account signed in with OAuth. The drive and its root item are looked up once
    /// at sign-in (Api.ExchangeAuthToken) and stored with the account; the account type picks the
    /// sign-in tenant and whether upload-session requests are signed.
    /// </summary>
    [Serializable]
    [SignUpUrl("https://onedrive.live.com", "OneDrive")]
    [Order(2), Group("Cloud Storage")]
    public class Account : OAuthAccountBase
    {
        public override string ProviderDisplayName => "OneDrive";

        /// <summary>
        /// ID of the account's own drive; the root folder's ID is built from it ("/drives/{id}/root").
        /// </summary>
        public string DriveId { get; set; }

        /// <summary>
        /// Item ID of the drive's root folder, used where a request needs a real item ID for the root
        /// (parentReference of a copy or move).
        /// </summary>
        public string RootDirId { get; set; }

        public OneDriveAccountType OneDriveAccountType { get; set; } = OneDriveAccountType.Personal;
    }
}
