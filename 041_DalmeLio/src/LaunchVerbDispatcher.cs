/*
 * Picks the startup handler that matches a command-line verb and runs it, and shuts the
 * application down if the handler fails.
 */
using System;
using System.Windows;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Models.CommandLineVerbs;
using DalmeLio.ViewModels.Browser;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

public static class LaunchVerbDispatcher
{
    public static DalmeLio.Core.Models.LaunchVerb CurrentVerb;

    public static void Dispatch(LaunchVerb verb)
    {
        // Stored before the handler runs, so code started by the handler can read the active verb.
        CurrentVerb = verb;

        AppStartup handler = verb switch
        {
            BrowseVerb => new AppStartup(),
            UploadVerb => new UploadLaunchHandler(),
            DownloadVerb => new DownloadCommandHandler(),
            KillVerb => new OtherInstanceCloser(),
            _ => null
        };

        try
        {
            // An unrecognised verb yields no handler, so nothing runs.
            handler?.Execute(verb);
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends the application without an error report, while any other exception
            // is reported before shutdown.
            Application.Current?.Shutdown();
        }
        catch (Exception e)
        {
            ErrorReporter.Report(e, StringTable.Lookup(807475977));
            Application.Current?.Shutdown();
        }
    }
}
