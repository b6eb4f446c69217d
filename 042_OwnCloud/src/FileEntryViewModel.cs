/*
 * Builds the label-and-value pairs shown for this entry: a directory yields its account's host and
 * user name, labelled via Loc.Get, and any other entry type yields an empty sequence.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Localization;
using RalroRel.Storages;
using RalroRel.Storages.OwnCloudApi;
using System.Collections.Generic;

namespace OwnCloud
{
    public partial class FileEntryViewModel : StorageContentItemViewModel
    {
        private IEnumerable<DisplayProperty> GetDisplayProperties()
        {
            // As an iterator, this check runs each time the sequence is enumerated, not when the
            // method is called, so it reads the current Type and Account.
            if (this.Type == DalmeLio.Core.Models.StorageEntryType.Directory)
            {
                yield return new DisplayProperty(Loc.Get("s_host"), this.Account.Host);
                yield return new DisplayProperty(Loc.Get("s_user"), this.Account.Username);
            }
        }
    }
}
