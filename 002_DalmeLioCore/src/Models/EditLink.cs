/*
 * Immutable holder for a link URL plus the optional share item id and permission id that came with
 * it.
 */
using Newtonsoft.Json;
using DalmeLio.Core.Security;

namespace DalmeLio.Core.Models
{
    public class EditLink
    {
        private readonly string url;
        private readonly string shareItemId;
        private readonly string createdPermissionId;

        public EditLink(string url, string shareItemId = null, string createdPermissionId = null)
        {
            this.url = url;
            this.shareItemId = shareItemId;
            this.createdPermissionId = createdPermissionId;
        }

        public string Url => url;

        public string ShareItemId => shareItemId;

        public string CreatedPermissionId => createdPermissionId;

        /// <summary>
        /// True only when a permission id was passed in; both id arguments default to null.
        /// </summary>
        public bool CreatedByUs => CreatedPermissionId != null;
    }
}
