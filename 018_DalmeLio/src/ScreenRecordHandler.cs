/*
 * Starts screen recording from the command line. If WaitForAcquire returns true after receiving a
 * callback that forwards the file path to a running instance, this process shuts down; otherwise
 * it opens the main window on a recording page.
 */
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Models.CommandLineVerbs;
using GalaSoft.MvvmLight.Threading;
public sealed class ScreenRecordHandler : LaunchHandler
{
    public override void Execute(LaunchVerb launchVerb)
    {
        var launchVerbScreenRecord = (ScreenRecordVerb)launchVerb;
        if (SingleInstanceGuard.WaitForAcquire(() => SendFileToRunningInstance("screenrecord", launchVerbScreenRecord.FilePath)))
        {
            ShutdownApplication();
            return;
        }

        DispatcherHelper.Initialize();
        InitializeServices();

        var pageToOpen = new ScreenRecordingPageViewModel(launchVerbScreenRecord.FilePath);
        var browseVerbToOpenScreenRecordingPage = new BrowseVerb { PageToOpen = pageToOpen };
        ShowMainWindow(browseVerbToOpenScreenRecordingPage);
    }
}
