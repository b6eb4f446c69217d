using System.Collections.Generic;
using Newtonsoft.Json;

namespace OneDrive.Models
{
    /// <summary>
    /// One page of a folder listing or search; NextLink is the next page's URL, null on the last.
    /// </summary>
    public class ItemsList
    {
        [JsonProperty("value")]
        public List<FileObject> Value { get; set; } = new List<FileObject>();

        [JsonProperty("@odata.nextLink")]
        public string NextLink { get; set; }
    }
}
