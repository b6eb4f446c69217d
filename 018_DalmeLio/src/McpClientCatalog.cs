/*
 * Builds the list of integration entries shown to the user, with one builder per client that fills
 * an IntegrationInfo with its key, display fields, setup kind, marker paths, snippet and, where
 * used, config path and steps. Config-file entries share ApplyConfigFileDefaults for their hint,
 * steps and JSON snippet, while the manual and command-line entries set these by hand.
 * BuildClientList probes the marker paths on disk to set IsInstalled, sorts, then appends the
 * generic fallback. Each JSON snippet nests a fresh BuildPayload result under a root key through
 * WrapSnippet, so all snippets carry the same executable path and startup arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalmeLio.Core.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Catalog of the external applications the program can be connected to, with their
/// configuration locations, setup steps and configuration snippets.
/// </summary>
internal static class McpClientCatalog
{
    /// <summary>
    /// Returns the eight named entries reordered, followed by the generic entry, and touches the
    /// file system at most once per non-empty marker path.
    /// </summary>
    public static List<IntegrationInfo> BuildClientList()
    {
        var items = new List<IntegrationInfo>
        {
            BuildCommandClient(),
            BuildAppDataClient(),
            BuildProfileClient(),
            BuildRoamingClient(),
            BuildProfileFolderClient(),
            BuildManualProfileClient(),
            BuildSingleFileClient(),
            BuildManualRoamingClient()
        };

        // An entry counts as installed when any of its install marker paths exists as a file or a directory;
        // an entry with no marker paths is never installed.
        foreach (var item in items)
        {
            // Any stops at the first existing marker, so later paths of that entry are not probed
            // once one is found.
            item.IsInstalled = item.InstallMarkerPaths.Any(path =>
            {
                // Null or empty marker paths are skipped so that path checks never see them.
                if (string.IsNullOrEmpty(path))
                    return false;

                // Path checks can throw on malformed paths or denied access; such a path counts as
                // absent instead of failing the whole list.
                try
                {
                    return File.Exists(path) || Directory.Exists(path);
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        // Installed entries first, then by order and name
        var sorted = items
            .OrderByDescending(i => i.IsInstalled)
            .ThenBy(i => i.SortOrder)
            .ThenBy(i => i.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // Added after sorting, so the generic entry always ends the list whatever its install
        // state; before it, OrderByDescending on the bool puts installed entries first, so an
        // installed entry with SortOrder 60 precedes an uninstalled one with SortOrder 10.
        sorted.Add(BuildGenericClient());
        return sorted;
    }

    /// <summary>
    /// Command-line entry: Command is the executable path framed by two table strings, with a
    /// trailing table string appended only when IsHostedProcess is false. No hint or steps are set,
    /// and its JSON snippet uses a fixed root key instead of ConfigRootKey.
    /// </summary>
    private static IntegrationInfo BuildCommandClient()
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905525106);
        item.SortOrder = 10;
        item.LogoName = StringTable.Lookup(-1905525088);
        item.DisplayName = StringTable.Lookup(-1905525062);
        item.Kind = McpClientSetupKind.CommandLine;
        item.Version = StringTable.Lookup(-1905525172);
        item.Link = StringTable.Lookup(-1905525133);
        item.Command = StringTable.Lookup(-1905525122) + IntegrationInfo.GetExecutablePath() + StringTable.Lookup(-1905531053) +
                       (IntegrationInfo.IsHostedProcess() ? string.Empty : StringTable.Lookup(-1905525203));
        // Both marker paths sit directly under the user profile; either one existing marks the
        // entry installed.
        item.InstallMarkerPaths.Add(Path.Combine(userProfile, StringTable.Lookup(-1905525188)));
        item.InstallMarkerPaths.Add(Path.Combine(userProfile, StringTable.Lookup(-1905524790)));

        item.Snippet = WrapSnippet(StringTable.Lookup(-1905525478));
        return item;
    }

    /// <summary>
    /// Config-file entry with SortOrder 20 and three marker paths: the config file, its parent
    /// folder under the roaming application data folder, and a separate folder under local app
    /// data.
    /// </summary>
    private static IntegrationInfo BuildAppDataClient()
    {
        var applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // The config file path is shown in the dialog and is also a marker path, so an existing config
        // file alone marks the entry installed.
        var configPath = Path.Combine(applicationData, StringTable.Lookup(-1905524769), StringTable.Lookup(-1905524758));

        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905524851);
        item.SortOrder = 20;
        item.LogoName = StringTable.Lookup(-1905525088);
        item.DisplayName = StringTable.Lookup(-1905524832);
        item.Kind = McpClientSetupKind.ConfigFile;
        item.ConfigFilePath = configPath;
        item.Version = StringTable.Lookup(-1905524809);
        item.InstallMarkerPaths.Add(configPath);
        item.InstallMarkerPaths.Add(Path.Combine(applicationData, StringTable.Lookup(-1905524769)));
        item.InstallMarkerPaths.Add(Path.Combine(localAppData, StringTable.Lookup(-1905524903)));

        // Must run after DisplayName, ConfigFilePath and ConfigRootKey are set, because the defaults read them
        // into the hint, steps and snippet.
        ApplyConfigFileDefaults(item);
        return item;
    }

    /// <summary>
    /// Config-file entry with SortOrder 70 whose config file sits in a folder under the user
    /// profile; that folder, not the file, is the first marker path. The file name uses the same
    /// table entry as the config file of BuildRoamingClient.
    /// </summary>
    private static IntegrationInfo BuildProfileClient()
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var configPath = Path.Combine(userProfile, StringTable.Lookup(-1905524881), StringTable.Lookup(-1905524867));

        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905524982);
        item.SortOrder = 70;
        item.LogoName = StringTable.Lookup(-1905524967);
        item.DisplayName = StringTable.Lookup(-1905524941);
        item.Kind = McpClientSetupKind.ConfigFile;
        item.ConfigFilePath = configPath;
        item.Version = StringTable.Lookup(-1905524930);
        item.InstallMarkerPaths.Add(Path.Combine(userProfile, StringTable.Lookup(-1905524881)));
        // The second marker path points under local app data, so an install found there also counts, even
        // without a profile folder.
        item.InstallMarkerPaths.Add(Path.Combine(localAppData, StringTable.Lookup(-1905526567), StringTable.Lookup(-1905524982), StringTable.Lookup(-1905526554)));

        ApplyConfigFileDefaults(item);
        return item;
    }

    /// <summary>
    /// Config-file entry with SortOrder 60; its config file lies two folders deep under roaming
    /// application data, and the first marker path is the folder containing it rather than the
    /// file.
    /// </summary>
    private static IntegrationInfo BuildRoamingClient()
    {
        var applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var configPath = Path.Combine(applicationData, StringTable.Lookup(-1905526535), StringTable.Lookup(-1905526654), StringTable.Lookup(-1905524867));

        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905526641);
        item.SortOrder = 60;
        item.LogoName = StringTable.Lookup(-1905526630);
        item.DisplayName = StringTable.Lookup(-1905526604);
        item.Kind = McpClientSetupKind.ConfigFile;
        item.ConfigFilePath = configPath;
        // ConfigRootKey becomes the root key of this entry's snippet; the other config-file entries never
        // set it, so their snippet uses whatever ConfigRootKey holds by default.
        item.ConfigRootKey = StringTable.Lookup(-1905526718);
        item.Version = StringTable.Lookup(-1905526704);
        item.InstallMarkerPaths.Add(Path.Combine(applicationData, StringTable.Lookup(-1905526535), StringTable.Lookup(-1905526654)));
        // This local app data marker shares its first folder segment with the markers of
        // BuildProfileClient and BuildProfileFolderClient.
        item.InstallMarkerPaths.Add(Path.Combine(localAppData, StringTable.Lookup(-1905526567), StringTable.Lookup(-1905526668), StringTable.Lookup(-1905526772)));

        ApplyConfigFileDefaults(item);
        return item;
    }

    /// <summary>
    /// Config-file entry with SortOrder 80; Key uses the same table entry as the middle folder of
    /// its config path, and that two-level folder is the first marker path.
    /// </summary>
    private static IntegrationInfo BuildProfileFolderClient()
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var configPath = Path.Combine(userProfile, StringTable.Lookup(-1905526755), StringTable.Lookup(-1905526742), StringTable.Lookup(-1905526725));

        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905526742);
        item.SortOrder = 80;
        item.LogoName = StringTable.Lookup(-1905526319);
        item.DisplayName = StringTable.Lookup(-1905526291);
        item.Kind = McpClientSetupKind.ConfigFile;
        item.ConfigFilePath = configPath;
        item.Version = StringTable.Lookup(-1905526278);
        item.InstallMarkerPaths.Add(Path.Combine(userProfile, StringTable.Lookup(-1905526755), StringTable.Lookup(-1905526742)));
        item.InstallMarkerPaths.Add(Path.Combine(localAppData, StringTable.Lookup(-1905526567), StringTable.Lookup(-1905526291), StringTable.Lookup(-1905526377)));

        ApplyConfigFileDefaults(item);
        return item;
    }

    /// <summary>
    /// Only the config file itself is a marker path here, so the entry shows as installed only once that
    /// file exists.
    /// </summary>
    private static IntegrationInfo BuildSingleFileClient()
    {
        // The config path is two levels under the user profile and shares its first folder with
        // the config path of BuildManualRoamingClient; SortOrder 40 places it between the manual
        // profile entry at 30 and the manual roaming entry at 50.
        var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), StringTable.Lookup(-1905526360), StringTable.Lookup(-1905526346));

        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905526454);
        item.SortOrder = 40;
        item.LogoName = StringTable.Lookup(-1905526435);
        item.DisplayName = StringTable.Lookup(-1905526409);
        item.Kind = McpClientSetupKind.ConfigFile;
        item.ConfigFilePath = configPath;
        item.Version = StringTable.Lookup(-1905526522);
        item.InstallMarkerPaths.Add(configPath);

        ApplyConfigFileDefaults(item);
        return item;
    }

    /// <summary>
    /// Manual entry with SortOrder 30: its snippet is the plain-text description from
    /// BuildDescription rather than JSON, and its hint and steps are built inline instead of
    /// through ApplyConfigFileDefaults, so the middle step uses its own table string.
    /// </summary>
    private static IntegrationInfo BuildManualProfileClient()
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var configPath = Path.Combine(userProfile, StringTable.Lookup(-1905526472), StringTable.Lookup(-1905526073));

        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905526055);
        item.SortOrder = 30;
        item.LogoName = StringTable.Lookup(-1905526039);
        item.DisplayName = StringTable.Lookup(-1905526141);
        item.Kind = McpClientSetupKind.Manual;
        item.ConfigFilePath = configPath;
        item.Version = StringTable.Lookup(-1905526125);
        item.Snippet = BuildDescription();
        // The hint reuses the config-file hint template, filled with the same table string that
        // supplies DisplayName.
        item.Hint = Loc.Get(StringTable.Lookup(-1905526083), new object[] { StringTable.Lookup(-1905526141) });
        item.InstallMarkerPaths.Add(Path.Combine(userProfile, StringTable.Lookup(-1905526472)));
        item.InstallMarkerPaths.Add(Path.Combine(localAppData, StringTable.Lookup(-1905526185), StringTable.Lookup(-1905526174)));
        // Steps must stay in this order: open the config at the config file path, then apply the
        // snippet, then finish in the named app.
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905526162), new object[] { configPath }));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905526251)));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905526218), new object[] { StringTable.Lookup(-1905526141) }));
        return item;
    }

    /// <summary>
    /// Manual entry with SortOrder 50 whose hint and three steps match what ApplyConfigFileDefaults
    /// would produce from its fields, but whose JSON snippet uses a fixed root key rather than
    /// ConfigRootKey.
    /// </summary>
    private static IntegrationInfo BuildManualRoamingClient()
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var configPath = Path.Combine(userProfile, StringTable.Lookup(-1905526360), StringTable.Lookup(-1905525803), StringTable.Lookup(-1905526725));

        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905525803);
        item.SortOrder = 50;
        item.LogoName = StringTable.Lookup(-1905525785);
        item.DisplayName = StringTable.Lookup(-1905525887);
        item.Kind = McpClientSetupKind.Manual;
        item.ConfigFilePath = configPath;
        item.Version = StringTable.Lookup(-1905525869);
        item.Snippet = WrapSnippet(StringTable.Lookup(-1905525478));
        item.Hint = Loc.Get(StringTable.Lookup(-1905526083), new object[] { StringTable.Lookup(-1905525887) });
        item.InstallMarkerPaths.Add(Path.Combine(userProfile, StringTable.Lookup(-1905526360), StringTable.Lookup(-1905525803)));
        // The second marker is a folder under roaming application data named with the same table
        // string as DisplayName.
        item.InstallMarkerPaths.Add(Path.Combine(applicationData, StringTable.Lookup(-1905525887)));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905526162), new object[] { configPath }));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905525838)));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905526218), new object[] { StringTable.Lookup(-1905525887) }));
        return item;
    }

    /// <summary>
    /// Fallback for apps that are not listed; it has no marker paths or config file path, so it is never marked
    /// installed.
    /// </summary>
    private static IntegrationInfo BuildGenericClient()
    {
        // SortOrder, LogoName, Version and Hint stay at their IntegrationInfo defaults; only the
        // display name goes through Loc with no arguments, and none of its three steps takes
        // format arguments.
        var item = new IntegrationInfo();
        item.Key = StringTable.Lookup(-1905525936);
        item.DisplayName = Loc.Get(StringTable.Lookup(-1905525924));
        item.Kind = McpClientSetupKind.Manual;
        item.Snippet = WrapSnippet(StringTable.Lookup(-1905525478));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905525900)));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905525838)));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905525991)));
        return item;
    }

    /// <summary>
    /// Fills the snippet, hint and three steps from the item's current DisplayName, ConfigFilePath
    /// and ConfigRootKey. Steps are appended, not replaced, so running this twice on one item would
    /// list each step twice.
    /// </summary>
    private static void ApplyConfigFileDefaults(IntegrationInfo item)
    {
        item.Snippet = WrapSnippet(item.ConfigRootKey);
        item.Hint = Loc.Get(StringTable.Lookup(-1905526083), new object[] { item.DisplayName });
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905526162), new object[] { item.ConfigFilePath }));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905525838)));
        item.Steps.Add(Loc.Get(StringTable.Lookup(-1905526218), new object[] { item.DisplayName }));
    }

    /// <summary>
    /// Builds the payload shared by every JSON snippet: a property holding a fixed table string, a
    /// property holding the executable path, and an array property holding the startup arguments in
    /// order; an empty argument list gives an empty array.
    /// </summary>
    public static JObject BuildPayload()
    {
        var payload = new JObject
        {
            [StringTable.Lookup(-1905525955)] = StringTable.Lookup(-1905527610),
            [StringTable.Lookup(-1905527598)] = IntegrationInfo.GetExecutablePath()
        };

        // The string array held as object[] through array covariance binds to JArray's params
        // constructor, so each argument becomes its own array element.
        object[] arguments = IntegrationInfo.GetStartupArguments();
        payload[StringTable.Lookup(-1905527584)] = new JArray(arguments);
        return payload;
    }

    /// <summary>
    /// Produces indented JSON shaped as an object with one property named rootKey, whose value is
    /// an object with one fixed-named property holding the payload. Each call rebuilds the payload,
    /// so the text reflects the executable path and arguments at call time.
    /// </summary>
    public static string WrapSnippet(string rootKey)
    {
        var root = new JObject();
        root[rootKey] = new JObject { [StringTable.Lookup(-1905532287)] = BuildPayload() };

        return root.ToString(Formatting.Indented);
    }

    /// <summary>
    /// Builds a three-line plain-text description: a heading line, a line with the executable path
    /// between two table strings, and a line with the argument list. With no arguments that list is
    /// a fixed table string; with arguments a and b it is the prefix, "a", the separator, "b", then
    /// the suffix.
    /// </summary>
    public static string BuildDescription()
    {
        string[] arguments = IntegrationInfo.GetStartupArguments();
        string argumentList = arguments.Length == 0
            ? StringTable.Lookup(-1905527676)
            : StringTable.Lookup(-1905527571) +
              string.Join(StringTable.Lookup(-1905527563), arguments.Select(arg => "\"" + arg + "\"")) +
              StringTable.Lookup(-1905527556);

        // Lines are joined with Environment.NewLine, so the line break follows the platform.
        return StringTable.Lookup(-1905527665) + Environment.NewLine +
               StringTable.Lookup(-1905527639) + IntegrationInfo.GetExecutablePath() + StringTable.Lookup(-1905525114) + Environment.NewLine +
               StringTable.Lookup(-1905527621) + argumentList;
    }
}
