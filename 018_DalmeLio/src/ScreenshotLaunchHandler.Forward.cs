using DalmeLio.Models.CommandLineVerbs;

public sealed partial class ScreenshotLaunchHandler
{
    /// <summary>
    /// Hands the screenshot to the instance that is already running; true when it took it.
    /// </summary>
    private static bool ForwardToRunningInstance(ScreenshotVerb screenshot)
    {
        return SendFileToRunningInstance("screenshot", screenshot.FilePath);
    }
}
