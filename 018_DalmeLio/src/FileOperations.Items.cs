using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.ViewModels.Browser;
using Mcp.Bridge;
using NeatView.Controls.TabsControl;
using Newtonsoft.Json.Linq;

internal static partial class FileOperations
{
    /// <summary>
    /// Shows the item in a browser tab: a folder is opened, a file is selected in its folder. With
    /// <paramref name="newTab"/> a new tab opens; otherwise a tab already showing the folder (or the active one) is used.
    /// </summary>
    public static async Task<JObject> GetItemAsync(string path, bool newTab)
    {
        AccountPath location = AccountPath.Parse(path);
        FileEntryBase entry = await FileEntryOperations.GetEntryAsync(location, true);
        AccountBase account = location.GetAccount();

        FileEntryBase folder = entry;
        List<FileEntryBase> selected = null;
        if (!entry.IsDirectory)
        {
            folder = await FileEntryOperations.GetEntryAsync(location.WithPath(ParentPathOf(entry.FullName)), true);
            selected = new List<FileEntryBase> { entry };
        }

        CloudBrowserViewModel browser = await McpEnvironment.RunOnUiThreadAsync(async () =>
        {
            EnsureInitialized();
            return newTab
                ? OpenNewBrowser(folder, selected)
                : await OpenBrowserAsync(account, folder, selected, true);
        });

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905541871)] = AccountPath.ResolvePath(account, entry, true),
            [StringTable.Lookup(-1905525285)] = AccountPath.ResolvePath(account, folder, true),
            [StringTable.Lookup(-1905535433)] = browser == null ? null : ((NeatView.ViewModels.DialogViewModel)browser).Title
        });
    }

    /// <summary>
    /// Writes <paramref name="content"/> as a UTF-8 text file at the path. An existing file is replaced only with
    /// <paramref name="overwrite"/>. A local-account file is written in place; any other account gets the file
    /// through an upload from the program's temp folder (its transfer status is returned).
    /// </summary>
    public static async Task<JObject> CopyItemAsync(string path, string content, bool overwrite)
    {
        if (content == null)
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905553485));
        }

        AccountPath target = AccountPath.Parse(path);
        RejectAccountRoot(target, path, "write", null);
        var parentAndName = await FileEntryOperations.GetParentAndNameAsync(target);
        FileEntryBase folder = parentAndName.Key;
        string name = parentAndName.Value;
        if (!folder.IsDirectory)
        {
            throw new CodedException(StringTable.Lookup(-1905537378),
                StringTable.Lookup(-1905525114) + folder.FullName + StringTable.Lookup(-1905537357));
        }

        FileEntryBase existing = await FileEntryOperations.GetEntryAsync(target, false);
        if (existing != null)
        {
            if (existing.IsDirectory || !overwrite)
            {
                throw new CodedException(StringTable.Lookup(-1905546616),
                    StringTable.Lookup(-1905525114) + existing.FullName + StringTable.Lookup(-1905600959));
            }
        }

        byte[] bytes = new UTF8Encoding(false).GetBytes(content);
        if (target.IsLocalAccount())
        {
            // A local-account folder carries its local path as its id.
            string localFolder = !string.IsNullOrEmpty(folder.ID) && Path.IsPathRooted(folder.ID)
                ? folder.ID
                : TransferRegistry.NormalizeRelativePath(folder.FullName);
            File.WriteAllBytes(Path.Combine(localFolder, name), bytes);
            await RefreshFolderAsync(target.GetAccount(), folder.FullName);
            FileEntryBase written = await FileEntryOperations.GetEntryAsync(target, true);
            JObject local = FileToolHandlers.BuildFileEntry(target.GetAccount(), written, true);
            local[StringTable.Lookup(-1905553545)] = existing != null;
            return McpEnvelope.Ok(local);
        }

        // The upload copies a file of the same name from a folder of its own under the temp folder.
        string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tempFolder);
        string tempFile = Path.Combine(tempFolder, name);
        File.WriteAllBytes(tempFile, bytes);

        if (existing != null)
        {
            await ConnectionManagerProvider.GetConnectionManager(target.GetAccount()).Remove(existing);
        }

        FileEntryBase source = await AccountsProvider.Instance.LocalAccount.GetApi().ResolvePath(tempFile);
        if (source == null)
        {
            throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905525114) + tempFile + StringTable.Lookup(-1905547971));
        }

        JObject status = await TransferRegistry.StartFolderTransfer(new List<FileEntryBase> { source }, folder, true,
            StringTable.Lookup(-1905602222) + name + StringTable.Lookup(-1905602195) + AccountPath.ResolvePath(target.GetAccount(), folder, true),
            new[] { name }, null);
        status[StringTable.Lookup(-1905541871)] = AccountPath.FormatPath(target.GetAccount(), target.Path);
        status[StringTable.Lookup(-1905543562)] = bytes.Length;
        status[StringTable.Lookup(-1905553545)] = existing != null;
        return status;
    }

    /// <summary>
    /// Deletes the item at the path (ConnectionManagerBase.Remove) and refreshes the tabs showing its folder.
    /// </summary>
    public static async Task<JObject> ResolveItemAsync(string path)
    {
        AccountPath target = AccountPath.Parse(path);
        RejectAccountRoot(target, path, "delete", null);
        FileEntryBase entry = await FileEntryOperations.GetEntryAsync(target, true);
        FileEntryOperations.RequireNotVirtual(entry, target, "delete");

        string resolvedPath = AccountPath.ResolvePath(target.GetAccount(), entry, true);
        await ConnectionManagerProvider.GetConnectionManager(target.GetAccount()).Remove(entry);
        await RefreshFolderAsync(target.GetAccount(), ParentPathOf(entry.FullName));

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905554050)] = true,
            [StringTable.Lookup(-1905541871)] = resolvedPath,
            [StringTable.Lookup(-1905549480)] = entry.IsDirectory
        });
    }

    /// <summary>
    /// A new browser tab on the folder, selecting the given entries once listed.
    /// </summary>
    internal static CloudBrowserViewModel OpenNewBrowser(FileEntryBase folder, List<FileEntryBase> selectedEntries)
    {
        CloudBrowserViewModel browser = ContainerExtensions.BuildUp(new CloudBrowserViewModel(BrowserItem.Create(folder), null)
        {
            EnableSplitView = true,
            ItemsToAutoSelect = selectedEntries
        }, false);
        TabsControlManager.Instance.Open(browser, null, true);
        return browser;
    }
}
