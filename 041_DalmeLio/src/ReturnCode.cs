/// <summary>
/// Error codes of the licence server's refusals (WebApiException.Code).
/// </summary>
internal static class ReturnCode
{
    /// <summary>The request is not allowed, e.g. a second trial on the same machine (LicensingService marks the trial used).</summary>
    public const int NotAllowed = 1001;
}
