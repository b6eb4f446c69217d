/*
 * Ends every other running process with a given name, leaving the current process alone, then
 * shuts this application down.
 */
using System.Diagnostics;
using System.Windows;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Browser;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Models;
using DalmeLio.Models.Extensions;
using DalmeLio.Models.Models;
using NeatView;
using NeatView.Misc;
using DalmeLio.Apps;

public sealed class OtherInstanceCloser : AppStartup
{
    public override void Execute( LaunchVerb remoteVerb )
    {
        foreach( var proc in Process.GetProcessesByName( StringTable.Lookup( 807476076 ) ) )
        {
            // The Id check keeps this process, which carries the same name, from killing itself.
            if( proc.Id != Process.GetCurrentProcess().Id )
                proc.Kill();
        }

        AppStartup.ShutdownApplication();
    }
}
