public sealed partial class ScreenshotLaunchHandler : LaunchHandler
{
    public ScreenshotLaunchHandler()
    {
    }

    public override void Execute(DalmeLio.Core.Models.LaunchVerb verb)
    {
        // Throws InvalidCastException if this handler is given any other verb type.
        var screenshot = (DalmeLio.Models.CommandLineVerbs.ScreenshotVerb)verb;

        // When WaitForAcquire returns true, this process shuts down without showing a window; the
        // callback passes the screenshot verb to ForwardToRunningInstance.
        if (SingleInstanceGuard.WaitForAcquire(() => ForwardToRunningInstance(screenshot)))
        {
            LaunchHandler.ShutdownApplication();
            return;
        }

        // The dispatcher helper and the services are set up before the main window opens on the
        // screenshot page for the file.
        GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
        LaunchHandler.InitializeServices();

        LaunchHandler.ShowMainWindow(new DalmeLio.Models.CommandLineVerbs.BrowseVerb
        {
            PageToOpen = new DalmeLio.Dialogs.ViewModels.ScreenshotPageViewModel(screenshot.FilePath),
        });
    }
}
