using System.Collections.Generic;
using System.Linq;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Models;

namespace OwnCloud
{
    public partial class FileEntryViewModel
    {
        /// <summary>
        /// The browser creates the view model of each entry with the entry (BrowserItem.Create).
        /// </summary>
        public FileEntryViewModel(FileEntryBase model) : base(model)
        {
        }

        /// <summary>
        /// The account of the entry, as this provider's account.
        /// </summary>
        private new Account Account => (Account)base.Account;

        /// <summary>
        /// The general rows, then the server and user for folders.
        /// </summary>
        public override IEnumerable<DisplayProperty> GetProperties()
        {
            return base.GetProperties().Concat(GetDisplayProperties());
        }
    }
}
