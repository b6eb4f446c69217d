namespace NAS.Models
{
    /// <summary>
    /// How the share is logged on to: as a user of the NAS (or of a workgroup), as its guest, or as
    /// a user of a Windows domain.
    /// </summary>
    public enum AuthType
    {
        Standard,
        Guest,
        Domain
    }
}
