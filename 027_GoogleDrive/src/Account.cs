/*
 * Defines a serializable OAuth account for a cloud storage service, tagged for sign-up, ordering
 * and grouping, and exposing its display name, account kind and import/export format mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DalmeLio.Browser;
using DalmeLio.Transfers;
using System.Runtime.CompilerServices;

namespace GoogleDrive
{
    [Serializable]
    [DalmeLio.Core.Misc.SignUpUrl("https://drive.google.com", "Google Drive")]
    [DalmeLio.Core.Misc.Order(1), DalmeLio.Core.Misc.Group("Cloud Storage")]
    public class Account : DalmeLio.Core.Base.OAuthAccountBase
    {
        public override string ProviderDisplayName
        {
            // Resolved through a numeric resource key, not a literal.
            get { return ResourceStrings.GetString(-1446584355); }
        }

        public Dictionary<string, List<string>> ImportFormats { get; set; }
        public Dictionary<string, List<string>> ExportFormats { get; set; }

        public override DalmeLio.Core.Base.ServiceAccountType AccountType => DalmeLio.Core.Base.ServiceAccountType.GDrive;
    }
}
