using System.Collections.Generic;
using Newtonsoft.Json;

namespace OneDrive.Models
{
    /// <summary>
    /// A drive resource: its ID, type ("personal", "business", ...) and quota in bytes.
    /// </summary>
    public class DriveInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("driveType")]
        public string DriveType { get; set; }

        [JsonProperty("quota")]
        public DriveQuota DriveQuota { get; set; }
    }

    public class DriveQuota
    {
        [JsonProperty("total")]
        public long Total { get; set; }

        [JsonProperty("used")]
        public long Used { get; set; }

        [JsonProperty("remaining")]
        public long Remaining { get; set; }
    }

    /// <summary>
    /// The answer of GET /drive, read as a list of drives: either a "value" array or the single
    /// drive object itself.
    /// </summary>
    public class GetDrivesResponse
    {
        [JsonProperty("value")]
        public List<DriveInfo> Value { get; set; }

        [JsonProperty("id")]
        private string Id
        {
            set => AddSingle(d => d.Id = value);
        }

        [JsonProperty("driveType")]
        private string DriveType
        {
            set => AddSingle(d => d.DriveType = value);
        }

        private void AddSingle(System.Action<DriveInfo> set)
        {
            if (Value == null)
                Value = new List<DriveInfo> { new DriveInfo() };
            set(Value[0]);
        }
    }
}
