/*
 * Implements file operations on account paths: creating folders, renaming items, and queueing
 * uploads or downloads. It also finds, activates and opens browser tabs in the main window. Every
 * path is parsed into an AccountPath, and writing operations first pass through RejectAccountRoot
 * so they cannot act on an account's root. Each write is followed by a refresh of the affected
 * parent folder. Transfer requests all funnel into QueueTransfersAsync, which checks every source
 * before handing the batch to the transfer registry. The tab helpers read the tab control from the
 * main window's view model each time they are called and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.ViewModels.Browser;
using Mcp.Bridge;
using NeatView.Controls.TabsControl;
using NeatView.ViewModels;
using Newtonsoft.Json.Linq;

internal static partial class FileOperations
{
    /// <summary>
    /// Throws only when the path names an account root: no file id and nothing left after trimming
    /// slashes. A path such as "/docs" returns without effect. When hint is null, the message ends
    /// with a fallback sentence built around the account ID.
    /// </summary>
    private static void RejectAccountRoot(AccountPath path, string rawPath, string action, string hint)
    {
        if (path.HasFileId() || !string.IsNullOrEmpty(path.Path.Trim('/')))
        {
            return;
        }

        string message = StringTable.Lookup(-1905525114)
            + rawPath
            + StringTable.Lookup(-1905601757)
            + path.GetAccount().Title
            + StringTable.Lookup(-1905601734)
            + action
            + StringTable.Lookup(-1905538526)
            + (hint ?? StringTable.Lookup(-1905611527) + path.GetAccount().ID + StringTable.Lookup(-1905611608));
        throw new CodedException(StringTable.Lookup(-1905527255), message);
    }

    public static async Task<JObject> CreateFoldersAsync(string path, bool recursive)
    {
        AccountPath target = AccountPath.Parse(path);
        if (target.HasFileId())
        {
            throw new CodedException(StringTable.Lookup(-1905527255), StringTable.Lookup(-1905601122));
        }

        RejectAccountRoot(target, path, StringTable.Lookup(-1905525300),
            StringTable.Lookup(-1905601189) + target.GetAccount().ID + StringTable.Lookup(-1905601266));

        ConnectionManagerBase connectionManager = ConnectionManagerProvider.GetConnectionManager(target.GetAccount());
        FileEntryBase folder = ApiProvider.GetApi(target.GetAccount()).GetRootFolder();
        // Trimming before the split keeps leading and trailing slashes from producing empty first
        // or last segments. Doubled slashes can still leave empty segments, which the loop skips.
        string[] segments = target.Path.Trim('/').Split('/');

        // Walks the path from the root folder one segment at a time, listing the current folder
        // and matching the segment by name, ignoring case. For example, "/a/b" with recursive
        // false and an existing "a": "a" is a directory, so it becomes the current folder. A
        // missing "b" is the last segment and is created. A missing "a" would throw instead.
        for (int index = 0; index < segments.Length; index++)
        {
            string segment = segments[index];
            if (string.IsNullOrEmpty(segment))
            {
                continue;
            }

            List<FileEntryBase> content = await connectionManager.GetFolderContent(folder);
            FileEntryBase existing = content.FirstOrDefault(item => string.Equals(item.Name, segment, StringComparison.OrdinalIgnoreCase));
            // isLast is taken from the raw segment index, including any empty segments that are
            // skipped.
            bool isLast = index == segments.Length - 1;

            if (existing == null)
            {
                if (!recursive && !isLast)
                {
                    throw new CodedException(StringTable.Lookup(-1905537963),
                        StringTable.Lookup(-1905525114) + folder.FullName + StringTable.Lookup(-1905528287) + segment + StringTable.Lookup(-1905600774));
                }

                folder = await connectionManager.CreateDirectory(segment, folder);
            }
            else
            {
                // Without recursive, the final folder must be new. With recursive, an existing
                // final folder is accepted and returned.
                if (isLast && !recursive)
                {
                    throw new CodedException(StringTable.Lookup(-1905546616),
                        StringTable.Lookup(-1905525114) + existing.FullName + StringTable.Lookup(-1905600959));
                }

                if (!existing.IsDirectory)
                {
                    throw new CodedException(StringTable.Lookup(-1905537378),
                        StringTable.Lookup(-1905525114) + existing.FullName + StringTable.Lookup(-1905537357));
                }

                folder = existing;
            }
        }

        // Refreshes the folder that holds the last folder reached, so the result shows in any open
        // view.
        await RefreshFolderAsync(target.GetAccount(), ParentPathOf(folder.FullName));
        return McpEnvelope.Ok(FileToolHandlers.BuildFileEntry(target.GetAccount(), folder, true));
    }

    public static async Task<JObject> RenameItemAsync(string path, string newName)
    {
        if (string.IsNullOrWhiteSpace(newName))
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905600935));
        }

        if (newName.IndexOfAny(new[] { '/', '\\' }) >= 0)
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905600905));
        }

        AccountPath target = AccountPath.Parse(path);
        RejectAccountRoot(target, path, StringTable.Lookup(-1905600565), null);

        FileEntryBase entry = await FileEntryOperations.GetEntryAsync(target, true);
        string oldName = entry.Name;

        // The conflict lookup is skipped when the names differ only in case. This lets a case-only
        // rename through, since a case-insensitive lookup would find the item itself.
        if (!string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase))
        {
            FileEntryBase conflict = await FileEntryOperations.GetEntryAsync(
                target.WithPath(CombinePath(ParentPathOf(entry.FullName), newName)), false);
            if (conflict != null)
            {
                throw new CodedException(StringTable.Lookup(-1905546616),
                    StringTable.Lookup(-1905525114) + newName + StringTable.Lookup(-1905600554));
            }
        }

        await ConnectionManagerProvider.GetConnectionManager(target.GetAccount()).Rename(entry, newName);
        await RefreshFolderAsync(target.GetAccount(), ParentPathOf(entry.FullName));

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905554050)] = true,
            [StringTable.Lookup(-1905554164)] = oldName,
            [StringTable.Lookup(-1905554151)] = newName,
            [StringTable.Lookup(-1905541871)] = AccountPath.ResolvePath(target.GetAccount(), entry, true)
        });
    }

    public static async Task<JObject> QueueSingleTransferAsync(string path, string destinationPath, bool isUpload)
    {
        return await QueueTransfersAsync(new List<string> { path }, destinationPath, isUpload);
    }

    /// <summary>
    /// Checks every source before anything is queued, so one bad path rejects the whole batch. The
    /// destination must resolve to a directory, and every source must be on the same account as the
    /// first one.
    /// </summary>
    public static async Task<JObject> QueueTransfersAsync(IList<string> paths, string destination, bool isUpload)
    {
        if (paths == null || paths.Count == 0)
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905600687));
        }

        AccountPath destinationPath = AccountPath.Parse(destination);
        FileEntryBase destinationFolder = await FileEntryOperations.GetDirectoryEntryAsync(destinationPath);
        List<FileEntryBase> entries = new List<FileEntryBase>();
        List<string> names = new List<string>();
        AccountPath firstSource = null;

        foreach (string path in paths)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905600650));
            }

            AccountPath source = AccountPath.Parse(path);
            string verb = isUpload ? StringTable.Lookup(-1905600732) : StringTable.Lookup(-1905600741);
            RejectAccountRoot(source, path, verb,
                StringTable.Lookup(-1905600719) + verb + StringTable.Lookup(-1905600709) + path + StringTable.Lookup(-1905602327));

            if (firstSource == null)
            {
                firstSource = source;
            }
            else if (source.GetAccount() == null || firstSource.GetAccount() == null || source.GetAccount().ID != firstSource.GetAccount().ID)
            {
                throw new CodedException(StringTable.Lookup(-1905547005),
                    StringTable.Lookup(-1905602385) + path + StringTable.Lookup(-1905602461) + firstSource.GetAccount().Title + StringTable.Lookup(-1905602444));
            }

            FileEntryBase entry = await FileEntryOperations.GetEntryAsync(source, true);

            // A directory cannot be transferred into itself. Entries match by full name, ignoring
            // case, and by account id.
            if (entry.IsDirectory && IsSameEntry(entry, destinationFolder))
            {
                throw new CodedException(StringTable.Lookup(-1905547005),
                    StringTable.Lookup(-1905525114) + entry.Name + StringTable.Lookup(-1905602527));
            }

            // Duplicate names, compared ignoring case, are rejected because every item lands in
            // the same destination folder. The names list stays index-aligned with entries and is
            // passed with them.
            if (names.Any(name => string.Equals(name, entry.Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new CodedException(StringTable.Lookup(-1905547005),
                    StringTable.Lookup(-1905602110) + entry.Name + StringTable.Lookup(-1905602074));
            }

            entries.Add(entry);
            names.Add(entry.Name);
        }

        // The description names the single item or gives the item count, then adds the resolved
        // destination path.
        string description = (isUpload ? StringTable.Lookup(-1905602222) : StringTable.Lookup(-1905602234))
            + (entries.Count == 1 ? entries[0].Name : entries.Count + StringTable.Lookup(-1905602210))
            + StringTable.Lookup(-1905602195)
            + AccountPath.ResolvePath(destinationPath.GetAccount(), destinationFolder, true);

        return await TransferRegistry.StartFolderTransfer(entries, destinationFolder, isUpload, description, names.ToArray(), null);
    }

    public static async Task<JObject> ValidateAndTransferAsync(string source, string destination, bool isMove)
    {
        AccountPath sourcePath = AccountPath.Parse(source);
        AccountPath destinationPath = AccountPath.Parse(destination);

        // A move needs a local source and a non-local destination. A copy needs the reverse, a
        // non-local source and a local destination. Each rule is checked separately so the error
        // names the failing side.
        if (isMove && !sourcePath.IsLocalAccount())
        {
            throw new CodedException(StringTable.Lookup(-1905547005),
                StringTable.Lookup(-1905599732) + source + StringTable.Lookup(-1905599681) + sourcePath.GetAccount().Title + StringTable.Lookup(-1905601332));
        }

        if (isMove && destinationPath.IsLocalAccount())
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905601399));
        }

        if (!isMove && sourcePath.IsLocalAccount())
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905601424));
        }

        if (!isMove && !destinationPath.IsLocalAccount())
        {
            throw new CodedException(StringTable.Lookup(-1905547005),
                StringTable.Lookup(-1905601083) + destination + StringTable.Lookup(-1905599681) + destinationPath.GetAccount().Title + StringTable.Lookup(-1905601025));
        }

        // Both kinds of request go through the same single-item queue. A move uploads and a copy
        // downloads.
        return await QueueSingleTransferAsync(source, destination, isMove);
    }

    private static Application GetApplication()
    {
        return Application.Current;
    }

    internal static Task<CloudBrowserViewModel> OpenBrowserAsync(AccountBase account, FileEntryBase entry, List<FileEntryBase> selectedEntries, bool fromAccount)
    {
        return OpenBrowserCoreAsync(account, entry, selectedEntries, fromAccount);
    }

    /// <summary>
    /// Makes sure the main window is shown, then picks a browser to reuse. In account mode that is
    /// a tab already showing this folder, which is activated; otherwise it is the active cloud
    /// browser. A reused browser navigates to the entry and reselects items; with none, a new
    /// split-view tab opens.
    /// </summary>
    private static async Task<CloudBrowserViewModel> OpenBrowserCoreAsync(AccountBase account, FileEntryBase entry, List<FileEntryBase> selectedEntries, bool fromAccount)
    {
        EnsureMainWindowShown();

        CloudBrowserViewModel browser = fromAccount ? FindBrowser(account, entry) : GetActiveCloudBrowser();
        if (fromAccount && browser != null)
        {
            ActivateDialog(browser);
        }

        if (browser != null)
        {
            await browser.Navigation.Navigate(BrowserItem.Create(entry), NavigationType.Normal);
            if (selectedEntries != null)
            {
                // Selection runs through a delayed helper with 300 as its delay argument, after
                // the navigation above has been awaited.
                MiscExtensions.SelectItemsWithDelay(browser, selectedEntries, 300);
            }

            return browser;
        }

        // A new browser receives the items through ItemsToAutoSelect rather than the delayed
        // selection used for reused browsers.
        CloudBrowserViewModel newBrowser = ContainerExtensions.BuildUp(new CloudBrowserViewModel(BrowserItem.Create(entry), null)
        {
            EnableSplitView = true,
            ItemsToAutoSelect = selectedEntries
        }, false);
        TabsControlManager.Instance.Open(newBrowser, null, true);
        return newBrowser;
    }

    /// <summary>
    /// Matches a tab whose current folder has the same account ID and full name, comparing the name
    /// ignoring case. Any exception while reading the tabs gives null, so the caller falls back to
    /// opening a new tab.
    /// </summary>
    private static CloudBrowserViewModel FindBrowser(AccountBase account, FileEntryBase entry)
    {
        if (account == null || entry == null || entry.FullName == null)
        {
            return null;
        }

        try
        {
            return GetCloudBrowsers().FirstOrDefault(browser =>
            {
                BrowserItemViewModel folder = browser.Content == null ? null : browser.Content.CurrentFolder;
                return folder != null
                    && folder.Account != null
                    && folder.Account.ID == account.ID
                    && string.Equals(folder.Model == null ? null : folder.Model.FullName, entry.FullName, StringComparison.OrdinalIgnoreCase);
            });
        }
        catch (Exception)
        {
            return null;
        }
    }

    internal static CloudBrowserViewModel GetActiveCloudBrowser()
    {
        try
        {
            return TabsControlManager.Instance.Select(typeof(CloudBrowserViewModel)) as CloudBrowserViewModel;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static List<CloudBrowserViewModel> GetCloudBrowsers()
    {
        return GetDialogs().OfType<CloudBrowserViewModel>().ToList();
    }

    /// <summary>
    /// Collects view models from each tab's content DataContext in tab order. FindDialog relies on
    /// this order for numeric lookups. Returns an empty list when no tab control is available.
    /// </summary>
    internal static List<DialogViewModel> GetDialogs()
    {
        ChromeTabControl tabControl = GetTabControl();
        if (tabControl == null)
        {
            return new List<DialogViewModel>();
        }

        return tabControl.Items
            .OfType<ChromeTabItem>()
            .Select(tab => tab.Content as FrameworkElement)
            .Where(element => element != null)
            .Select(element => element.DataContext)
            .OfType<DialogViewModel>()
            .ToList();
    }

    internal static DialogViewModel GetActiveDialog()
    {
        ChromeTabControl tabControl = GetTabControl();
        ChromeTabItem tab = tabControl == null ? null : tabControl.SelectedItem as ChromeTabItem;
        FrameworkElement element = tab == null ? null : tab.Content as FrameworkElement;
        if (element != null)
        {
            return element.DataContext as DialogViewModel;
        }

        return null;
    }

    /// <summary>
    /// A blank query returns the active tab. A number, with an optional leading '#', indexes into
    /// tab order, so "#2" gives the third tab and out-of-range numbers give null. Other text tries
    /// an exact title match, ignoring case, and then the first title containing it.
    /// </summary>
    internal static DialogViewModel FindDialog(string query)
    {
        List<DialogViewModel> dialogs = GetDialogs();
        if (string.IsNullOrWhiteSpace(query))
        {
            return GetActiveDialog();
        }

        string search = query.Trim().TrimStart('#');
        int index;
        if (int.TryParse(search, out index))
        {
            if (index < 0 || index >= dialogs.Count)
            {
                return null;
            }

            return dialogs[index];
        }

        DialogViewModel match = dialogs.FirstOrDefault(dialog => string.Equals(dialog.Title, search, StringComparison.OrdinalIgnoreCase));
        if (match != null)
        {
            return match;
        }

        return dialogs.FirstOrDefault(dialog => dialog.Title != null && dialog.Title.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    internal static void ActivateDialog(DialogViewModel dialog)
    {
        ChromeTabControl tabControl = GetTabControl();
        if (tabControl == null)
        {
            return;
        }

        // Finds the tab by comparing its DataContext to the dialog by reference.
        ChromeTabItem tab = tabControl.Items
            .OfType<ChromeTabItem>()
            .FirstOrDefault(item => item.Content is FrameworkElement element && element.DataContext == dialog);
        if (tab != null)
        {
            tabControl.SelectedItem = tab;
        }
    }

    /// <summary>
    /// Returns null when there is no application, no main window, or a main window whose
    /// DataContext is not a TabbedWindowViewModel.
    /// </summary>
    private static ChromeTabControl GetTabControl()
    {
        Window window = GetApplication() == null ? null : GetApplication().MainWindow;
        TabbedWindowViewModel viewModel = window == null ? null : window.DataContext as TabbedWindowViewModel;
        if (viewModel != null)
        {
            return viewModel.TabControl;
        }

        return null;
    }

    internal static string GetParentPath(string path)
    {
        return ParentPathOf(path);
    }

    /// <summary>
    /// Splits at the last '/' after trailing slashes are trimmed, but cuts the untrimmed string.
    /// For example, "/a/b/" gives index 2, so the result is "/a". When the only '/' is at position
    /// 0, as in "/a", or when the path is empty, the lookup string is returned.
    /// </summary>
    private static string ParentPathOf(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return StringTable.Lookup(-1905528287);
        }

        int index = path.TrimEnd('/').LastIndexOf('/');
        if (index > 0)
        {
            return path.Substring(0, index);
        }

        return StringTable.Lookup(-1905528287);
    }

    /// <summary>
    /// Only adds the separator string between parent and name when the parent differs from that
    /// same lookup string. Otherwise it prefixes the name with it directly.
    /// </summary>
    private static string CombinePath(string parent, string name)
    {
        if (parent != StringTable.Lookup(-1905528287))
        {
            return parent + StringTable.Lookup(-1905528287) + name;
        }

        return StringTable.Lookup(-1905528287) + name;
    }

    /// <summary>
    /// Two entries count as the same only when both exist, their full names match ignoring case,
    /// and their account ids are equal.
    /// </summary>
    private static bool IsSameEntry(FileEntryBase first, FileEntryBase second)
    {
        return first != null
            && second != null
            && string.Equals(first.FullName, second.FullName, StringComparison.OrdinalIgnoreCase)
            && first.AccountId == second.AccountId;
    }
}
