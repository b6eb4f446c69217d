using Newtonsoft.Json;

namespace OneDrive.Models
{
    /// <summary>
    /// Progress of an asynchronous copy, read from its monitor URL; ResourceId is the new item's ID
    /// once Status is "completed".
    /// </summary>
    public class OperationStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("resourceId")]
        public string ResourceId { get; set; }

        [JsonProperty("percentageComplete")]
        public double PercentageComplete { get; set; }
    }
}
