/*
 * Registers and removes the Explorer context-menu extension in HKEY_CLASSES_ROOT. Install and
 * Uninstall both load the extension assembly from the program's base folder and use its server
 * class's GUID as the CLSID. Install writes the COM class first, then points each context-menu
 * target at it, and Uninstall deletes them in the reverse order. On non-Windows systems the public
 * methods return false or do nothing. IsInstalled checks only the "*" (files) target.
 */
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;

/// <summary>
/// Registration of the Explorer context-menu extension (DalmeLio.ShellExtension.dll beside the exe) the way a
/// SharpShell server is registered: its COM class under HKCR\CLSID and a ContextMenuHandlers entry for files,
/// folders and the folder background. Needs an elevated process.
/// </summary>
public static partial class PathScanner
{
	private const string ShellExtensionAssemblyName = "DalmeLio.ShellExtension";
	private const string ContextMenuHandlerName = "DalmeLio";
	private static readonly string[] ContextMenuTargets = { "*", "Directory", @"Directory\Background" };

	public static bool RunningAsAdministrator()
	{
		if (!OperatingSystem.IsWindows())
			return false;

		using var identity = WindowsIdentity.GetCurrent();
		return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
	}

	public static bool IsInstalled()
	{
		if (!OperatingSystem.IsWindows())
			return false;

		using var key = Registry.ClassesRoot.OpenSubKey($@"*\shellex\ContextMenuHandlers\{ContextMenuHandlerName}");
		return key != null;
	}

	public static void Install()
	{
		if (!OperatingSystem.IsWindows())
			return;

		Type server = FindShellExtensionServer();
		// The "B" format puts braces around the GUID, and upper-casing it makes Install and
		// Uninstall build the same key name.
		string clsid = server.GUID.ToString("B").ToUpperInvariant();

		using (var inproc = Registry.ClassesRoot.CreateSubKey($@"CLSID\{clsid}\InprocServer32"))
		{
			// With mscoree.dll as the in-process server, the .NET runtime hosts the class named by
			// Class, loading it from Assembly or CodeBase.
			inproc.SetValue(string.Empty, "mscoree.dll");
			inproc.SetValue("ThreadingModel", "Both");
			inproc.SetValue("Class", server.FullName);
			inproc.SetValue("Assembly", server.Assembly.FullName);
			inproc.SetValue("CodeBase", new Uri(server.Assembly.Location).AbsoluteUri);
		}

		foreach (string target in ContextMenuTargets)
		{
			using var handler = Registry.ClassesRoot.CreateSubKey($@"{target}\shellex\ContextMenuHandlers\{ContextMenuHandlerName}");
			handler.SetValue(string.Empty, clsid);
		}
	}

	public static void Uninstall()
	{
		if (!OperatingSystem.IsWindows())
			return;

		foreach (string target in ContextMenuTargets)
		{
			// Passing false means a missing key raises no error, so Uninstall also works when
			// nothing is registered.
			Registry.ClassesRoot.DeleteSubKeyTree($@"{target}\shellex\ContextMenuHandlers\{ContextMenuHandlerName}", false);
		}

		Type server = FindShellExtensionServer();
		Registry.ClassesRoot.DeleteSubKeyTree($@"CLSID\{server.GUID.ToString("B").ToUpperInvariant()}", false);
	}

	/// <summary>
	/// The most derived context-menu server class of the extension assembly (019's DalmeLioShellExtension
	/// derives from 004's DalmelioShellExtension).
	/// </summary>
	private static Type FindShellExtensionServer()
	{
		string path = Path.Combine(AppContext.BaseDirectory, ShellExtensionAssemblyName + ".dll");
		Assembly assembly = Assembly.LoadFrom(path);
		Type[] servers = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && IsContextMenuServer(t)).ToArray();
		// Keeps a server that no other server derives from: if B derives from A, A is skipped and
		// B is returned.
		return servers.FirstOrDefault(t => !servers.Any(o => o.BaseType == t)) ?? throw new InvalidOperationException("No shell extension server in " + path);
	}

	private static bool IsContextMenuServer(Type type)
	{
		// The loop starts at the base type, so SharpContextMenu itself never matches, and the
		// match is by name only.
		for (Type t = type.BaseType; t != null; t = t.BaseType)
		{
			if (t.Name == "SharpContextMenu")
				return true;
		}

		return false;
	}
}
