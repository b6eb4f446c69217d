namespace DalmeLio.Apps.Settings;

/// <summary>
/// How the video player renders: with the graphics card, or in software only.
/// </summary>
public enum VideoDecodeMode
{
	Hardware,
	Software,
	SoftwareOnly = Software
}
