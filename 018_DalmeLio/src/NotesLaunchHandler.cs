/*
 * Opens the app on the notes page, unless WaitForAcquire returns true. In that case the callback
 * forwards the "notes" request to the running instance, and this process shuts down.
 */
using DalmeLio.Core.Models;
using DalmeLio.Models;
using DalmeLio.Models.CommandLineVerbs;
using DalmeLio.ViewModels.Notes;
using GalaSoft.MvvmLight.Threading;

public sealed class NotesLaunchHandler : LaunchHandler
{
    public override void Execute(LaunchVerb verb)
    {
        if (SingleInstanceGuard.WaitForAcquire(() => SendFileToRunningInstance("notes", null)))
        {
            ShutdownApplication();
            return;
        }

        DispatcherHelper.Initialize();
        InitializeServices();
        ShowMainWindow(new BrowseVerb { PageToOpen = new NotesPageViewModel() });
    }
}
