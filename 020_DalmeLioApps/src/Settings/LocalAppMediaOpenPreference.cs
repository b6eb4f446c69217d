namespace DalmeLio.Apps.Settings;

/// <summary>
/// Whether images and videos opened in a local program are downloaded first or streamed from the
/// account, or the user is asked each time.
/// </summary>
public enum LocalAppMediaOpenPreference
{
	Ask,
	AlwaysDownload,
	AlwaysStream
}
