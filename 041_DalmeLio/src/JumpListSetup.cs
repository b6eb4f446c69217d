/*
 * Builds a taskbar jump list holding one task, which starts the current executable with a fixed
 * argument and uses an icon from a subfolder next to the assembly. After a delay, the list is
 * attached to the running Application.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;
using DalmeLio.Core.Localization;
using NeatView.Misc;

public static class JumpListSetup
{
    public static async Task CreateJumpListAsync()
    {
        // The list is built only after a five-second wait, and an awaiting caller is held for that
        // time.
        await Task.Delay( 5000 );

        string directoryPath = Path.Combine(new DirectoryInfo( Assembly.GetExecutingAssembly( ).Location ).Parent?.FullName
            , StringTable.Lookup( 807476937 )
        );

        JumpList jumpList = new JumpList( );

        JumpTask taskForReport = new JumpTask( )
        {
            Title = Loc.Get( StringTable.Lookup( 807476519 ) ),
            Description = Loc.Get( StringTable.Lookup( 807476491 ) ),
            ApplicationPath = Environment.ProcessPath,
            Arguments = StringTable.Lookup( 807476597 ),
            IconResourcePath = Path.Combine( directoryPath, StringTable.Lookup( 807476544 ) ),
            WorkingDirectory = new DirectoryInfo( Assembly.GetExecutingAssembly( ).Location ).Parent?.FullName,
            IconResourceIndex = 0
        };
        jumpList.JumpItems.Add( taskForReport );

        // The finished list is attached to Application.Current through GuiUtils.Invoke rather than
        // directly.
        GuiUtils.Invoke( ( ) => JumpList.SetJumpList( Application.Current, jumpList ), true );
    }
};
