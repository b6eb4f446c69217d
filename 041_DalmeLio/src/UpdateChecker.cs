/*
 * When the running assembly's path contains a marker string, compares the version parsed from that
 * path with versions parsed from subfolders of an install folder under LocalApplicationData. If a
 * subfolder holds a newer version and a launcher executable exists in that folder, it starts the
 * launcher with the current arguments plus one more. It then throws OperationCanceledException so
 * the caller stops this instance. Without the launcher it only shows a message. Any other failure
 * is logged and the current instance keeps running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

public static partial class UpdateChecker
{
    /// <summary>
    /// Callers must let OperationCanceledException through, since it signals that a newer copy has
    /// been launched.
    /// </summary>
    public static void CheckForUpdate()
    {
        string currentLocation = Assembly.GetExecutingAssembly().Location;
        // If the location lacks the marker, no check is made at all.
        if ( !currentLocation.Contains( StringTable.Lookup( 807473945 ) ) )
            return;

        try
        {
            Version currentVersion = ExtractVersionFromPath( currentLocation );
            if ( currentVersion == null )
                return;

            string localAppData = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
            // The install folder is named after the entry assembly's file name without its
            // extension; a table string is used when there is no entry location.
            string appName = Path.GetFileNameWithoutExtension( Assembly.GetEntryAssembly()?.Location ?? StringTable.Lookup( 807476076 ) );
            string squirrelAppDir = Path.Combine( localAppData, appName );

            if ( !Directory.Exists( squirrelAppDir ) )
                return;

            // Only subfolders matching the search pattern are considered, and names that do not
            // parse are skipped.
            string[] versionDirs = Directory.GetDirectories( squirrelAppDir, StringTable.Lookup( 807474021 ) );
            Version latestVersion = null;

            foreach ( string dir in versionDirs )
            {
                Version version = ExtractVersionFromPath( dir );
                if ( version != null )
                {
                    // Version compares each component numerically, so 1.10.0 beats 1.9.5, which a
                    // string comparison would get wrong.
                    if ( latestVersion == null || version > latestVersion )
                    {
                        latestVersion = version;
                    }
                }
            }

            if ( latestVersion != null && currentVersion < latestVersion )
            {
                string latestExePath = Path.Combine( squirrelAppDir, appName + StringTable.Lookup( 807474033 ) );
                if ( File.Exists( latestExePath ) )
                {
                    // Skip(1) drops the executable path that GetCommandLineArgs puts first; each
                    // remaining argument is escaped before joining.
                    string[] originalArgs = Environment.GetCommandLineArgs();

                    string combinedArgs = string.Join( StringTable.Lookup( 807473929 ),
                        originalArgs.Skip( 1 ).Select( arg => EscapeArgument( arg ) )
                    );

                    // A further argument is appended when there are arguments, or used alone when
                    // there are none.
                    if ( !string.IsNullOrEmpty( combinedArgs ) )
                        combinedArgs += StringTable.Lookup( 807474044 );
                    else
                        combinedArgs = StringTable.Lookup( 807474011 );

                    Process.Start( new ProcessStartInfo
                    {
                        FileName = latestExePath,
                        Arguments = combinedArgs,
                        UseShellExecute = true
                    } );

                    // Thrown after the launch; the catch below rethrows it instead of logging it.
                    throw new OperationCanceledException( StringTable.Lookup( 807474105 ) );
                }
                else
                {
                    ShowUpgradeNotification( currentVersion, latestVersion );
                }
            }
        }
        catch ( OperationCanceledException )
        {
            throw;
        }
        catch ( Exception ex )
        {
            // Any other error, including IO failures while scanning, is logged and swallowed so
            // startup continues.
            ErrorLogger.WriteErrorLog( StringTable.Lookup( 807474079 ), ex );
        }
    }

    /// <summary>
    /// Regex groups 1 to 3 become major, minor and build, so groups 2, 10 and 3 give 2.10.3. No
    /// match, or an int.Parse failure such as overflow, yields null.
    /// </summary>
    private static Version ExtractVersionFromPath( string path )
    {
        try
        {
            Match match = Regex.Match( path, StringTable.Lookup( 807474170 ) );
            if ( match.Success )
            {
                return new Version( int.Parse( match.Groups[1].Value ), int.Parse( match.Groups[2].Value ), int.Parse( match.Groups[3].Value ) );
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// The message joins three table strings, the first two formatted with the current and latest
    /// versions.
    /// </summary>
    private static void ShowUpgradeNotification( Version currentVersion, Version latestVersion )
    {
        MessageBox.Show( 
            string.Format( StringTable.Lookup( 807474136 ), currentVersion   ) +  
            string.Format( StringTable.Lookup( 807473685 ), latestVersion ) + StringTable.Lookup( 807473789 ) 
            ,
            StringTable.Lookup( 807473465 ),
            MessageBoxButton.OK,
            MessageBoxImage.Exclamation 
            
            );
    }
};
