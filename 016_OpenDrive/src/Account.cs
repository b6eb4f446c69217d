using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace OpenDrive
{
    /// <summary>
    /// An OpenDrive account signed in with user name and password; the Api logs in once per
    /// instance and sends the session ID with each request.
    /// </summary>
    [Serializable]
    [SignUpUrl("https://www.opendrive.com/pricing", "OpenDrive")]
    [Order(11), Group("Cloud Storage")]
    public class Account : PasswordAuthAccountBase
    {
        public override string ProviderDisplayName => "OpenDrive";
    }
}
