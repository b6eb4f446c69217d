/*
 * Maps a parsed launch verb to its startup handler and runs it, shutting the WPF application down
 * if the handler throws.
 */
using System.Windows;
using DalmeLio.Core.Models;
using DalmeLio.Models.CommandLineVerbs;
public static class LaunchDispatcher
{
    public static LaunchVerb CurrentVerb;
    public static void Dispatch(LaunchVerb launchVerb)
    {
        // Set before the handler runs, so code reached during Execute can read the verb being
        // served.
        CurrentVerb = launchVerb;
        AppStartup launchLoader = CreateHandler(launchVerb);

        try
        {
            // An unrecognised verb yields a null handler, so nothing runs and no shutdown happens
            // here.
            launchLoader?.Execute(launchVerb);
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends the app without an error report; other failures are reported first
            // and then shut down.
            Application.Current?.Shutdown();
        }
        catch (Exception ex)
        {
            ErrorReporter.Report(ex, "Launch load error");
            Application.Current?.Shutdown();
        }
    }

    /// <summary>
    /// The handler that starts the program for a verb (null for a verb without one); touches no WPF type.
    /// </summary>
    public static AppStartup CreateHandler(LaunchVerb launchVerb)
    {
        AppStartup launchLoader = null;
        // The type tests run in this order and the first matching verb type decides the handler.
        if (launchVerb is BrowseVerb)
            launchLoader = new LaunchHandler();
        else if (launchVerb is UploadVerb)
            launchLoader = new UploadLaunchHandler();
        else if (launchVerb is DownloadVerb)
            launchLoader = new DownloadCommandHandler();
        else if (launchVerb is ShareVerb)
            launchLoader = new ShareVerbHandler();
        else if (launchVerb is ScreenshotVerb)
            launchLoader = new ScreenshotLaunchHandler();
        else if (launchVerb is ScreenRecordVerb)
            launchLoader = new ScreenRecordHandler();
        else if (launchVerb is NotesVerb)
            launchLoader = new NotesLaunchHandler();
        else if (launchVerb is KillVerb)
            launchLoader = new KillLaunchHandler();
        return launchLoader;
    }
}
