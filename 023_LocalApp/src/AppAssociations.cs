/*
 * Collects the programs that can open a file extension from several Windows registry areas and
 * from the shell association API, and builds an in-memory listing of file names with links.
 * AppCandidateCollector drives the lookup. It takes lists from an AppRegistryScanner, then merges
 * the per-extension maps that AppAssociations and RegistryAppCollector fill once in their static
 * constructors. While merging, it drops entries whose executable path is empty or already present.
 * RegistryPathCache builds its own static map in the same way, and no shown member rebuilds these
 * maps after they are first filled. DynamicFileExporter sets members on a runtime-typed file entry
 * through lazily created call sites kept in nested static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Microsoft.CSharp.RuntimeBinder;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using LocalApp.Utils;

internal static class DynamicFileExporter
{
    /// <summary>
    /// Builds a file entry whose content is a text listing. The listing has a header line and a
    /// blank line, then three lines per file: a label with the name without its extension, baseUrl
    /// joined to the URL-encoded name, and a blank line. With an empty list, only the header and
    /// one blank line are written.
    /// </summary>
    public static FileEntryBase ExportFileNames(List<FileEntryBase> files, string baseUrl)
    {
        StreamWriter writer;
        object fileEntry = ApiProvider.GetApi(AccountsProvider.Instance.DynamicFileAccount).CreateFileEntry();

        // Each call site is created on first use and reused on every later call, so the binder
        // runs once per member rather than once per export.
        if (CallSiteCache.NameSetSite == null)
        {
            CallSiteCache.NameSetSite = CallSite<Func<CallSite, object, string, object>>.Create(
                Binder.SetMember(CSharpBinderFlags.None, StringDecoder.GetString(-337486313), typeof(DynamicFileExporter),
                    new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
                    }));
        }
        CallSiteCache.NameSetSite.Target(CallSiteCache.NameSetSite, fileEntry, StringDecoder.GetString(-337486310));

        if (CallSiteCache.ValueSetSite == null)
        {
            CallSiteCache.ValueSetSite = CallSite<Func<CallSite, object, string, object>>.Create(
                Binder.SetMember(CSharpBinderFlags.None, StringDecoder.GetString(-337486295), typeof(DynamicFileExporter),
                    new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
                    }));
        }
        CallSiteCache.ValueSetSite.Target(CallSiteCache.ValueSetSite, fileEntry, StringDecoder.GetString(-337486280));

        MemoryStream stream = new MemoryStream();
        // The writer is not disposed, because disposing a StreamWriter also closes its underlying
        // stream, and this stream is handed to the entry below.
        writer = new StreamWriter(stream);
        writer.WriteLine(StringDecoder.GetString(-337486124));
        writer.WriteLine();
        foreach (FileEntryBase file in files)
        {
            writer.WriteLine(StringDecoder.GetString(-337486106) + CommonHelper.GetFileNameWithoutExtension(file.Name));
            writer.WriteLine(baseUrl + StringDecoder.GetString(-337486083) + StringExtenders.UpperCaseUrlEncode(file.Name));
            writer.WriteLine();
        }
        // Without the flush, buffered characters would not yet be in the stream, and both Length
        // and the stream contents would come up short.
        writer.Flush();
        // Rewinds the stream so whoever reads it from the entry starts at the header rather than
        // at the end.
        stream.Position = 0L;

        if (CallSiteCache.LengthSetSite == null)
        {
            CallSiteCache.LengthSetSite = CallSite<Func<CallSite, object, long, object>>.Create(
                Binder.SetMember(CSharpBinderFlags.None, StringDecoder.GetString(-337486194), typeof(DynamicFileExporter),
                    new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                    }));
        }
        CallSiteCache.LengthSetSite.Target(CallSiteCache.LengthSetSite, fileEntry, stream.Length);

        if (CallSiteCache.StreamSetSite == null)
        {
            CallSiteCache.StreamSetSite = CallSite<Func<CallSite, object, MemoryStream, object>>.Create(
                Binder.SetMember(CSharpBinderFlags.None, StringDecoder.GetString(-337486187), typeof(DynamicFileExporter),
                    new CSharpArgumentInfo[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                    }));
        }
        CallSiteCache.StreamSetSite.Target(CallSiteCache.StreamSetSite, fileEntry, stream);

        if (CallSiteCache.ConvertSite == null)
        {
            CallSiteCache.ConvertSite = CallSite<Func<CallSite, object, FileEntryBase>>.Create(
                Binder.Convert(CSharpBinderFlags.None, typeof(FileEntryBase), typeof(DynamicFileExporter)));
        }
        // The runtime conversion throws a RuntimeBinderException if the created entry cannot be
        // converted to FileEntryBase.
        return CallSiteCache.ConvertSite.Target(CallSiteCache.ConvertSite, fileEntry);
    }

    private static class CallSiteCache
    {
        public static CallSite<Func<CallSite, object, string, object>> NameSetSite;
        public static CallSite<Func<CallSite, object, string, object>> ValueSetSite;
        public static CallSite<Func<CallSite, object, long, object>> LengthSetSite;
        public static CallSite<Func<CallSite, object, MemoryStream, object>> StreamSetSite;
        public static CallSite<Func<CallSite, object, FileEntryBase>> ConvertSite;
    }
}

internal static class RegistryPathCache
{
    /// <summary>
    /// Maps a registry subkey name to a path value that is always wrapped in the delimiter string.
    /// </summary>
    private static readonly Dictionary<string, string> _appPaths;
    static RegistryPathCache()
    {
        _appPaths = new Dictionary<string, string>();
        InitPath();
    }
    /// <summary>
    /// Returns null for an unknown key, and lookup uses the dictionary's default case-sensitive
    /// comparer.
    /// </summary>
    public static string GetPath(string extension) => _appPaths.ContainsKey(extension) ? _appPaths[extension] : null;
    private static void InitPath()
    {
        // The same subkey path is read under LocalMachine and then under CurrentUser. Later writes
        // overwrite earlier ones, so a CurrentUser entry wins over a LocalMachine entry with the
        // same name.
        using (RegistryKey lMkey = Registry.LocalMachine.OpenSubKey(StringDecoder.GetString(-337485971)))
        {
            if (lMkey != null)
                InitPath(lMkey);
        }
        using (RegistryKey cUkey = Registry.CurrentUser.OpenSubKey(StringDecoder.GetString(-337485971)))
        {
            if (cUkey != null)
                InitPath(cUkey);
        }
    }
    private static void InitPath(RegistryKey softKey)
    {
        foreach (string subKeyName in softKey.GetSubKeyNames())
        {
            using (RegistryKey key = softKey.OpenSubKey(subKeyName))
            {
                // Reads the key's default (unnamed) value. A missing value becomes null and is
                // skipped.
                string str1 = key.GetValue((string)null)?.ToString();
                // Only values containing the marker string are kept. A value that does not already
                // start with the delimiter gets the delimiter added to both ends, so "abc" becomes
                // delimiter + "abc" + delimiter.
                if (str1 != null && str1.Contains(StringDecoder.GetString(-337486626)))
                    _appPaths[subKeyName] = str1.StartsWith(StringDecoder.GetString(-337486584)) ? str1 : StringDecoder.GetString(-337486584) + str1 + StringDecoder.GetString(-337486584);
            }
        }
    }
}

internal sealed class AppAssociations
{
    /// <summary>
    /// Maps each value name found under an application key's child key to every application that
    /// listed it.
    /// </summary>
    private static readonly Dictionary<string, List<AppInfo> > clsidMap;

    static AppAssociations()
    {
        clsidMap = new Dictionary<string, List<AppInfo>>();
        Setinfo();
    }

    private static void Setinfo()
    {
        // If the root key is absent, the map simply stays empty and every lookup returns null.
        using (RegistryKey rootKey = Registry.ClassesRoot.OpenSubKey(StringDecoder.GetString(-337487573)))
        {
            if (rootKey == null)
                return;
            foreach (string subKeyName in rootKey.GetSubKeyNames())
            {
                using (RegistryKey subKey = rootKey.OpenSubKey(subKeyName))
                {
                    SetInfo(subKey);
                }
            }
        }
    }

    /// <summary>
    /// Value names are copied before the child key is closed. The application itself is then
    /// resolved from the parent key, and keys without a resolvable application add nothing.
    /// </summary>
    private static void SetInfo(RegistryKey softKey)
    {
        AppInfo appInfo;
        string[] valueNames;
        using (RegistryKey key = softKey.OpenSubKey(StringDecoder.GetString(-337487418)))
        {
            if (key == null)
                return;
            valueNames = key.GetValueNames();
        }
        {
            appInfo = AppInfoHelper.GetAppExePath(softKey);
            if (appInfo == null)
                return;
            // The same AppInfo instance is appended under each value name. Scanning the same name
            // twice adds a repeat, which AppCandidateCollector later drops by executable path.
            foreach (string key in valueNames)
            {
                List<AppInfo> appInfoList;
                appInfoList = clsidMap.TryGetValue(key, out appInfoList) ? appInfoList : new List<AppInfo>();
                appInfoList.Add(appInfo);
                clsidMap[key] =appInfoList;
            }
        }
    }

    /// <summary>
    /// Returns the shared list itself, or null when the extension is unknown, so callers must
    /// handle null.
    /// </summary>
    public static List<AppInfo> GetAppsForExtension(string extension) => !clsidMap.ContainsKey(extension) ? null : clsidMap[extension];
}

internal static class NativeAssociation
{
    [DllImport("Shlwapi.dll", EntryPoint = "AssocQueryString", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint AssocQueryString(AssocFlags flags, AssocStringType str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In][Out] ref uint pcchOut);

    /// <summary>
    /// Uses the two-call pattern. With a null buffer, AssocQueryString returns S_FALSE (1) and sets
    /// length to the required size, including the terminator. The second call fills the buffer and
    /// returns S_OK (0). Any other result yields null.
    /// </summary>
    public static string GetAssociatedProgram(string extension)
    {
        uint length = 0u;
        if (AssocQueryString(AssocFlags.ASSOCF_VERIFY, AssocStringType.ASSOCSTR_EXECUTABLE, extension, null, null, ref length) != 1u)
            return null;
        StringBuilder builder = new StringBuilder((int)length);
        if (AssocQueryString(AssocFlags.ASSOCF_VERIFY, AssocStringType.ASSOCSTR_EXECUTABLE, extension, null, builder, ref length) != 0u)
            return null;
        return builder.ToString();
    }
}

internal sealed class AppCandidateCollector
{
    /// <summary>
    /// The extension string that is passed unchanged to every source of candidates.
    /// </summary>
    private readonly string fileInfo;
    private readonly List<AppInfo> appList;

    public AppCandidateCollector(string fileInfo)
    {
        this.fileInfo = fileInfo;
        this.appList = new List<AppInfo>();
        // The list is filled in the constructor, so Candidates is complete as soon as the object
        // exists.
        InitAppInfoList();
    }

    /// <summary>
    /// Returns the live list rather than a copy.
    /// </summary>
    public List<AppInfo> Candidates() => appList;

    private void InitAppInfoList()
    {
        // Order sets precedence. When two sources report the same executable, only the first one
        // added is kept, so shell apps come ahead of the static maps.
        AppRegistryScanner procFrindyExe = new AppRegistryScanner(fileInfo);
        AddAppInfo(procFrindyExe.GetShellApps());
        AddAppInfo(procFrindyExe.GetRegisteredApps());
        if (procFrindyExe.GetPrimaryApp() != null)
            AddAppInfo(procFrindyExe.GetPrimaryApp());
        AddAppInfo(AppAssociations.GetAppsForExtension(fileInfo));
        AddAppInfo(RegistryAppCollector.GetAppsForExt(fileInfo));
    }

    private void AddAppInfo(List<AppInfo> appInfos)
    {
        if (appInfos == null)
            return;
        // Entries with a null or empty executable path are skipped before the duplicate check.
        foreach (AppInfo appInfo in appInfos.Where<AppInfo>(i => !string.IsNullOrEmpty(i.ExePath)))
            AddAppInfo(appInfo);
    }

    private void AddAppInfo(AppInfo appInfo)
    {
        // Paths are compared ordinally and ignoring case, so two paths differing only in letter
        // case count as one candidate.
        if (Candidates().Any<AppInfo>(i => string.Equals(i.ExePath, appInfo.ExePath, StringComparison.OrdinalIgnoreCase)))
            return;
        Candidates().Add(appInfo);
    }
}

internal static class RegistryAppCollector
{
    /// <summary>
    /// Maps an extension to the applications found under the scanned roots, built once on first
    /// use.
    /// </summary>
    private static readonly Dictionary<string, List<AppInfo>> extensionMap;

    static RegistryAppCollector()
    {
        extensionMap = new Dictionary<string, List<AppInfo>>();
        ScanRoots();
    }

    private static void ScanRoots()
    {
        // CurrentUser is scanned before LocalMachine. Both append rather than overwrite, so
        // per-user applications appear earlier in each list.
        using (RegistryKey cUkey = Registry.CurrentUser.OpenSubKey(StringDecoder.GetString(-337486045)))
        {
            if (cUkey != null)
                ScanRoot(cUkey);
        }
        using (RegistryKey lMkey = Registry.LocalMachine.OpenSubKey(StringDecoder.GetString(-337486045)))
        {
            if (lMkey != null)
                ScanRoot(lMkey);
        }
    }

    /// <summary>
    /// Application keys sit two levels below the root: root, then each subkey, then each of its
    /// children.
    /// </summary>
    private static void ScanRoot(RegistryKey rootKey)
    {
        foreach (string subKeyName in rootKey.GetSubKeyNames())
        {
            using (RegistryKey subKey = rootKey.OpenSubKey(subKeyName))
            {
                ScanChildren(subKey);
            }
        }
    }

    private static void ScanChildren(RegistryKey parentKey)
    {
        foreach (string subKeyName in parentKey.GetSubKeyNames())
        {
            using (RegistryKey subKey = parentKey.OpenSubKey(subKeyName))
            {
                ReadApp(subKey);
            }
        }
    }

    /// <summary>
    /// Only application keys that have the named child key count. That child key's value names are
    /// taken as the extensions the application handles.
    /// </summary>
    private static void ReadApp(RegistryKey appKey)
    {
        using (RegistryKey key = appKey.OpenSubKey(StringDecoder.GetString(-337486022)))
        {
            if (key == null)
                return;
            AppInfo appInfo = AppInfoHelper.GetAppExePath(appKey);
            if (appInfo == null)
                return;
            foreach (string extension in key.GetValueNames())
            {
                List<AppInfo> appInfoList;
                appInfoList = extensionMap.TryGetValue(extension, out appInfoList) ? appInfoList : new List<AppInfo>();
                appInfoList.Add(appInfo);
                extensionMap[extension] = appInfoList;
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown extension, which AppCandidateCollector treats as nothing to add.
    /// </summary>
    public static List<AppInfo> GetAppsForExt(string extension) => !extensionMap.ContainsKey(extension) ? null : extensionMap[extension];
}
