/// <summary>
/// Holds the deserialized revisions array from a JSON revision-list response.
/// </summary>
internal sealed class RevisionListResponse
{
    [Newtonsoft.Json.JsonProperty("revisions")]
    public System.Collections.Generic.IEnumerable<GoogleDrive.Models.Revision> Revisions { get; set; }
}
