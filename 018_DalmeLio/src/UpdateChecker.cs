/*
 * Reads the running version from the executing assembly's path and compares it with versions
 * parsed from folder names under a local application-data folder named after the entry assembly.
 * When a newer folder exists, it starts a launcher from that folder with the current arguments
 * plus a table string, then throws OperationCanceledException. If the launcher file is missing, it
 * shows a warning box instead. Other failures are logged and the app keeps running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

/// <summary>
/// Detects when a newer installed version exists beside the running one and restarts
/// through the launcher, or warns the user when no launcher is found.
/// </summary>
public static partial class UpdateChecker
{
	public static void CheckForUpdate()
	{
		string location = Assembly.GetExecutingAssembly().Location;
		// The check runs only when the path contains this table marker; otherwise it returns
		// before any file-system access.
		if( !location.Contains( StringTable.Lookup( -1905533590 ) ) )
		{
			return;
		}

		try
		{
			Version currentVersion = ParseVersion( location );
			if( currentVersion == null )
			{
				return;
			}

			string localAppData = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
			// A table name is used when there is no entry assembly or its location is null.
			string appName = Path.GetFileNameWithoutExtension( Assembly.GetEntryAssembly()?.Location ?? StringTable.Lookup( -1905529755 ) );
			string appFolder = Path.Combine( localAppData, appName );
			if( !Directory.Exists( appFolder ) )
			{
				return;
			}

			string[] versionFolders = Directory.GetDirectories( appFolder, StringTable.Lookup( -1905533578 ) );
			Version newestVersion = null;
			foreach( string folder in versionFolders )
			{
				Version version = ParseVersion( folder );
				if( version != null )
				{
					// Version compares major, then minor, then build, so 1.10.0 beats 1.9.5.
					if( newestVersion == null || version > newestVersion )
					{
						newestVersion = version;
					}
				}
			}

			// Equal versions do nothing; only a strictly newer folder triggers a restart or a
			// warning.
			if( newestVersion != null && currentVersion < newestVersion )
			{
				string launcher = Path.Combine( appFolder, appName + StringTable.Lookup( -1905533694 ) );
				if( File.Exists( launcher ) )
				{
					string[] commandLineArgs = Environment.GetCommandLineArgs();
					// Each argument after the program path goes through QuoteArgument before
					// joining.
					string arguments = string.Join( StringTable.Lookup( -1905538068 ), commandLineArgs.Skip( 1 ).Select(
						TransformCache.CachedTransform ?? ( TransformCache.CachedTransform = new Func<string, string>( TransformCache.Instance.QuoteArgument ) ) ) );
					if( !string.IsNullOrEmpty( arguments ) )
					{
						arguments += StringTable.Lookup( -1905533681 );
					}
					else
					{
						arguments = StringTable.Lookup( -1905533652 );
					}
					Process.Start( new ProcessStartInfo { FileName = launcher, Arguments = arguments, UseShellExecute = true } );
					// The exception lets callers stop this instance, and the catch below rethrows
					// it so it is never logged.
					throw new OperationCanceledException( StringTable.Lookup( -1905533238 ) );
				}
				ShowOutdatedWarning( currentVersion, newestVersion );
			}
		}
		catch( OperationCanceledException )
		{
			throw;
		}
		catch( Exception exc )
		{
			ErrorLogger.WriteErrorLog( StringTable.Lookup( -1905533200 ), exc );
		}
	}

	private static Version ParseVersion( string text )
	{
		try
		{
			// Groups 1 to 3 become major, minor and build; any failure, including an int.Parse
			// overflow, returns null.
			Match match = Regex.Match( text, StringTable.Lookup( -1905533299 ) );
			if( match.Success )
			{
				return new Version( int.Parse( match.Groups[ 1 ].Value ), int.Parse( match.Groups[ 2 ].Value ), int.Parse( match.Groups[ 3 ].Value ) );
			}
		}
		catch
		{
		}
		return null;
	}

	private static void ShowOutdatedWarning( Version currentVersion, Version newestVersion )
	{
		// The message joins both versions with a fixed tail and is shown with an OK button and an
		// exclamation icon.
		MessageBox.Show(
			string.Format( StringTable.Lookup( -1905533269 ), currentVersion ) + string.Format( StringTable.Lookup( -1905533338 ), newestVersion ) + StringTable.Lookup( -1905533426 ),
			StringTable.Lookup( -1905533110 ),
			MessageBoxButton.OK,
			MessageBoxImage.Exclamation );
	}

	[Serializable]
	private sealed partial class TransformCache
	{
		/// <summary>
		/// Built on first use in CheckForUpdate and reused by later calls.
		/// </summary>
		public static Func<string, string> CachedTransform;
		public static readonly TransformCache Instance = new TransformCache();
	}
}
