/*
 * Starts the app for the upload launch verb: it prepares the dispatcher helper and services, then
 * processes the verb as an UploadVerb.
 */
using DalmeLio.Core.Models;
using DalmeLio.Models.CommandLineVerbs;
using GalaSoft.MvvmLight.Threading;

public sealed partial class UploadLaunchHandler : AppStartup
{
    public override void Execute(LaunchVerb launchVerb)
    {
        DispatcherHelper.Initialize();

        InitializeServices();
        
        ProcessUploadVerb((UploadVerb)launchVerb);
    }
}
