/*
 * Browser item for NAS entries that supplies the account details shown for the root item.
 */
using System.Collections.Generic;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using NAS.Models;

namespace NAS
{
    public class FileEntryViewModel : StorageContentItemViewModel
    {
        public FileEntryViewModel(FileEntryBase model) : base(model)
        {
        }

        private Account Acc
        {
            get { return (Account)Account; }
        }

        /// <summary>
        /// Only the root item ("/") gets properties: the address and auth type always, the user
        /// name when it is set, and Domain labelled as Domain for domain logins or as Workgroup for
        /// standard ones. A guest account shows Address, AuthType and Username "guest", and any
        /// other item gets an empty list.
        /// </summary>
        public override IEnumerable<DisplayProperty> GetProperties()
        {
            var properties = new List<DisplayProperty>();
            if (FullName == "/")
            {
                properties.Add(new DisplayProperty(Loc.Get("DalmeLio.Browser.Root.Address"), Acc.Address));
                properties.Add(new DisplayProperty(Loc.Get("AuthType"), Acc.AuthType));
                if (!string.IsNullOrEmpty(Acc.Username))
                {
                    properties.Add(new DisplayProperty(Loc.Get("DalmeLio.Browser.Root.Username"), Acc.Username));
                }
                if (!string.IsNullOrEmpty(Acc.Domain) && Acc.AuthType == AuthType.Domain)
                {
                    properties.Add(new DisplayProperty(Loc.Get("DalmeLio.Browser.Root.Domain"), Acc.Domain));
                }
                if (!string.IsNullOrEmpty(Acc.Domain) && Acc.AuthType == AuthType.Standard)
                {
                    properties.Add(new DisplayProperty(Loc.Get("DalmeLio.Browser.Root.Workgroup"), Acc.Domain));
                }
            }
            return properties;
        }
    }
}
