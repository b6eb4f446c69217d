using System.Collections.Generic;
using System.Linq;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Models;

namespace SeaFile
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
        /// The general rows, then the library's server and user.
        /// </summary>
        public override IEnumerable<DisplayProperty> GetProperties()
        {
            return base.GetProperties().Concat(DisplayPropertiesOverride);
        }
    }
}
