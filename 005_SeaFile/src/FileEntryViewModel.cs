/*
 * Supplies extra display rows for a storage entry: repository entries get the account's host and
 * username as localized label and value pairs, and other entries get none.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Dynamic;
using System.IO.Compression;
using System.Security;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;

using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Localization;
using DalmeLio.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Models;
using DalmeLio.Browser.UI;
using DalmeLio.Transfers;

namespace SeaFile
{
    #region Settings
    public partial class FileEntryViewModel : StorageContentItemViewModel
    {
        protected IEnumerable<DisplayProperty> DisplayPropertiesOverride
        {
            get
            {
                // The iterator runs lazily, so this type check is evaluated on each enumeration
                // rather than when the property is read.
                if (Type == StorageEntryType.Repository)
                {
                    // The cast requires Account to hold this namespace's Account type; any other
                    // type throws InvalidCastException during enumeration.
                    yield return new DisplayProperty(Loc.Get("Host"), ((Account)Account).Host);
                    yield return new DisplayProperty(Loc.Get("User"), ((Account)Account).Username);
                }
            }
        }
    }
    #endregion
}
