/*
 * Adds, checks and removes one keyed entry under a configurable root object in a JSON settings
 * file described by an IntegrationInfo. HasEntry only reads. EnableEntry and DisableEntry load the
 * file through DetectDalmelioConfigFileRoot, change the JObject in memory and save it through
 * WriteDalmelioConfigFile, which copies any existing file to a timestamped backup before swapping
 * in the new content. The edit methods report each outcome as an McpConfigEditResult with a
 * status, a localized message and, after a write, the backup path. Failures come back as Error
 * results instead of being thrown.
 */
using DalmeLio.Core.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;

/// <summary>
/// Adds and removes an entry in a JSON settings file
/// </summary>
internal static class JsonSettingsEditor
{
    /// <summary>
    /// Returns true only when the file parses, its root key holds an object and that object has the
    /// entry key. A missing file makes the loader return null, which gives false, and any read or
    /// parse exception is also turned into false.
    /// </summary>
    public static bool HasEntry(IntegrationInfo info)
    {
        if (info == null || string.IsNullOrEmpty(info.ConfigFilePath))
            return false;
        try
        {
            JObject res = DetectDalmelioConfigFileRoot(info.ConfigFilePath)?[info.ConfigRootKey] as JObject;
            return res?[StringTable.Lookup(-1905532287)] != null;
        }
        catch (Exception)
        {
            return false;
        }
    }


    /// <summary>
    /// Stores the payload from McpClientCatalog.BuildPayload under the entry key. A missing file is
    /// treated as an empty object, so the first enable creates the file and its root object.
    /// </summary>
    public static McpConfigEditResult EnableEntry(IntegrationInfo info)
    {
        if (info == null || string.IsNullOrEmpty(info.ConfigFilePath))
            return ReturnError(Loc.Get("File_editor_info_file_not_found"));
        McpConfigEditResult returnValue;
        try
        {
            JObject original;
            if (File.Exists(info.ConfigFilePath))
            {
                try
                {
                    original = DetectDalmelioConfigFileRoot(info.ConfigFilePath);
                }
                catch (JsonException ex)
                {
                    // Malformed JSON is caught here so that the parser's message reaches the user,
                    // instead of falling into the generic catch below.
                    return ReturnError(Loc.Get("File_editor_info_config_is_not_readable", ex.Message));
                }
                // The loader returns null if the file vanished after the existence check above.
                if (original == null)
                    return ReturnError(Loc.Get("File_editor_info_config_is_not_readable", info.ConfigFilePath));
            }
            else
            {
                original = new JObject();
            }

            // The config root key must hold an object. Any other token there is refused rather than
            // overwritten, so unrelated user data is never clobbered.
            JObject configRoot = original[info.ConfigRootKey] as JObject;
            if (configRoot == null)
            {
                if (original[info.ConfigRootKey] != null)
                    return ReturnError(Loc.Get("File_editor_config_wrapper_not_current", info.ConfigRootKey));
                configRoot = new JObject();
                original[info.ConfigRootKey] = configRoot;
            }

            JObject conf = McpClientCatalog.BuildPayload();

            JToken currentProject = configRoot[StringTable.Lookup(-1905532287)];
            // DeepEquals compares structure and values, so a stored entry with identical content
            // returns a Warning without writing, and repeated enables leave no extra backups. An
            // entry with different content is overwritten.
            if (currentProject != null && JToken.DeepEquals(currentProject, conf))
            {
                returnValue = new McpConfigEditResult();
                returnValue.SetStatus(ConnectionStatus.Warning);
                returnValue.SetMessage(Loc.Get("File_editor_warning_file_already_in_project", info.DisplayName));
                return returnValue;
            }

            // configRoot is the same object held inside original, so this assignment is what the
            // write below saves.
            configRoot[StringTable.Lookup(-1905532287)] = conf;

            // Backup file
            string backupFilePath = WriteDalmelioConfigFile(info.ConfigFilePath, original);

            returnValue = new McpConfigEditResult();
            returnValue.SetStatus(ConnectionStatus.Success);
            returnValue.SetMessage(info.Hint);
            returnValue.SetBackupPath(backupFilePath);
        }
        catch (UnauthorizedAccessException)
        {
            // Permission failures and other I/O failures get their own messages; any other
            // exception falls through to its raw message.
            returnValue = ReturnError(Loc.Get("File_editor_error_cant_get_access", info.ConfigFilePath));
        }
        catch (IOException ex)
        {
            returnValue = ReturnError(Loc.Get("File_editor_error_cant_get_access_when_detect", ex.Message));
        }
        catch (Exception ex)
        {
            returnValue = ReturnError(ex.Message);
        }

        return returnValue;
    }


    /// <summary>
    /// Removes only the entry key and leaves the root object and its other keys in place. Unlike
    /// EnableEntry, a missing file is an error. An entry that is already absent reports Success
    /// without writing, so a repeated disable makes no backup.
    /// </summary>
    public static McpConfigEditResult DisableEntry(IntegrationInfo info)
    {
        if (info == null || string.IsNullOrEmpty(info.ConfigFilePath) || !File.Exists(info.ConfigFilePath))
            return ReturnError(Loc.Get("File_editor_info_file_not_found"));

        McpConfigEditResult returnValue;
        try
        {
            JObject original;
            try
            {
                original = DetectDalmelioConfigFileRoot(info.ConfigFilePath);
            }
            catch (JsonException ex)
            {
                return ReturnError(Loc.Get("File_editor_info_config_is_not_readable", ex.Message));
            }

            // The null-conditional covers a file that vanished after the check above; that case is
            // reported as already removed.
            JObject projectFolder = original?[info.ConfigRootKey] as JObject;
            if (projectFolder?[StringTable.Lookup(-1905532287)] == null)
            {
                returnValue = new McpConfigEditResult();
                returnValue.SetStatus(ConnectionStatus.Success);
                returnValue.SetMessage(Loc.Get("File_editor_info_file_removed", info.DisplayName));
                return returnValue;
            }

            projectFolder.Remove(StringTable.Lookup(-1905532287));

            // Backup file
            string backupFilePath = WriteDalmelioConfigFile(info.ConfigFilePath, original);

            returnValue = new McpConfigEditResult();
            returnValue.SetStatus(ConnectionStatus.Success);
            returnValue.SetMessage(Loc.Get("File_editor_info_file_removed", info.DisplayName));
            returnValue.SetBackupPath(backupFilePath);
        }
        catch (Exception ex)
        {
            returnValue = ReturnError(ex.Message);
        }

        return returnValue;
    }

    /// <summary>
    /// Convert file into JObject
    /// </summary>
    /// <param name="filePath">Path to json file</param>
    /// <returns>Generated instance</returns>
    private static JObject DetectDalmelioConfigFileRoot(string filePath)
    {
        if (!File.Exists(filePath))
            return null;

        string jsonString = File.ReadAllText(filePath);
        // A whitespace-only file is treated as an empty object so it can be filled instead of
        // failing to parse.
        if (string.IsNullOrWhiteSpace(jsonString))
            return new JObject();

        // Comments are loaded as tokens and written back when the object is serialized. A
        // non-object root or invalid JSON throws a JsonException, which the edit methods catch.
        return JObject.Parse(jsonString, new JsonLoadSettings
        {
            CommentHandling = CommentHandling.Load,
            LineInfoHandling = LineInfoHandling.Ignore
        });
    }

    /// <summary>
    /// Returns the backup path, or null when there was no earlier file to back up.
    /// </summary>
    private static string WriteDalmelioConfigFile(string configFilePath, JObject configRoot)
    {
        string configDirectory = Path.GetDirectoryName(configFilePath);
        if (!string.IsNullOrEmpty(configDirectory) && !Directory.Exists(configDirectory))
            Directory.CreateDirectory(configDirectory);

        string backupFilePath = null;
        if (File.Exists(configFilePath))
        {
            // The timestamp format comes from StringTable. Overwrite is enabled so that a backup
            // with the same name is replaced instead of throwing.
            backupFilePath = configFilePath + ".old." + DateTime.Now.ToString(StringTable.Lookup(-1905527370));
            File.Copy(configFilePath, backupFilePath, true);
        }

        // The temp name is fixed, so WriteAllText overwrites any temp file left from an earlier
        // run.
        string tempConfigFilePath = configFilePath + ".tmp-";
        // UTF8Encoding(false) writes no byte-order mark.
        File.WriteAllText(tempConfigFilePath, configRoot.ToString(Formatting.Indented), new UTF8Encoding(false));

        // File.Replace requires an existing destination, so a new file is moved into place
        // instead. The null backup argument is used because the copy above already made the
        // backup.
        if (File.Exists(configFilePath))
            File.Replace(tempConfigFilePath, configFilePath, null);
        else
            File.Move(tempConfigFilePath, configFilePath);

        return backupFilePath;
    }

    /// <summary>
    /// Builds an Error result carrying the message, with no backup path.
    /// </summary>
    private static McpConfigEditResult ReturnError(string message)
    {
        McpConfigEditResult returnValue = new McpConfigEditResult();
        returnValue.SetStatus(ConnectionStatus.Error);
        returnValue.SetMessage(message);

        return returnValue;
    }
}
