/*
 * Builds JSON result envelopes for tool requests that list the remote apps able to open a file
 * entry, list, close or activate open dialog tabs, and open or close a split view in the active
 * cloud browser. Each operation either returns McpEnvelope.Ok with a JObject or throws
 * CodedException with a code and a message built from StringTable lookups. The small request
 * classes take their inputs through public fields, which must be set before their async method
 * runs. Most of those methods await Task.CompletedTask and then do all their work synchronously on
 * the calling thread. Display values read from apps and dialogs go through SafeGet, so a throwing
 * getter yields null instead of failing the whole response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DalmeLio.Apps;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.Misc;
using DalmeLio.ViewModels.Browser;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;
using NeatView.Controls.TabsControl;
using NeatView.ViewModels;

/// <summary>
/// Lists, opens and activates the apps, windows and tabs that show remote files.
/// </summary>
internal static partial class AppFileOpener
{
    /// <summary>
    /// Resolves the path to an entry and throws for directories. It then gathers all apps and the
    /// default app, keeps only the non-local ones, and returns one JSON item per kept app together
    /// with counts and a status message.
    /// </summary>
    public static async Task<JObject> ListOpenersAsync(string path)
    {
        var context = new FileContext();
        var location = AccountPath.Parse(path);
        context.Entry = await FileEntryOperations.GetEntryAsync(location, true);
        if (context.Entry.IsDirectory)
            throw new CodedException(StringTable.Lookup(-1905536987),
                StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905536972));

        // GetApps and GetDefaultApp run one after the other on the thread pool through Task.Run,
        // not on the calling thread.
        var apps = await Task.Run(() => context.GetApps());
        var defaultApp = await Task.Run(() => context.GetDefaultApp());
        var remoteApps = apps.Where(IsRemoteApp).ToList();
        // Counts every app filtered out, including apps whose IsLocalApp throws, because
        // IsRemoteApp returns false for them; with 5 apps of which 3 are remote, hidden is 2.
        var hidden = apps.Count - remoteApps.Count;
        // A default app that is not remote is dropped, so the default name and flags never point
        // at an app missing from items.
        if (defaultApp != null && !IsRemoteApp(defaultApp))
            defaultApp = null;

        var items = new JArray();
        foreach (var app in remoteApps)
        {
            var item = new AppItem { App = app };
            // The default flag compares apps by name rather than by reference, so two distinct
            // apps with the same name would both be flagged.
            items.Add(new JObject
            {
                [StringTable.Lookup(-1905535921)] = GetAppName(item.App),
                [StringTable.Lookup(-1905536550)] = SafeGet(() => item.GetTitle()),
                [StringTable.Lookup(-1905536532)] = defaultApp != null && GetAppName(defaultApp) == GetAppName(item.App),
                [StringTable.Lookup(-1905536516)] = SafeGet(() => item.GetDescription()),
                [StringTable.Lookup(-1905536630)] = GetAppKind(item.App)
            });
        }

        // The message field takes one of three strings: one that embeds the hidden count when no
        // items remain but some were hidden, one when there were no apps at all, and one when at
        // least one item exists.
        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905536609)] = AccountPath.ResolvePath(location.GetAccount(), context.Entry, true),
            [StringTable.Lookup(-1905536600)] = items,
            [StringTable.Lookup(-1905535976)] = items.Count,
            [StringTable.Lookup(-1905536587)] = defaultApp == null ? null : GetAppName(defaultApp),
            [StringTable.Lookup(-1905536700)] = hidden,
            [StringTable.Lookup(-1905535710)] = items.Count == 0
                ? hidden > 0
                    ? StringTable.Lookup(-1905536287) + hidden.ToString() + StringTable.Lookup(-1905536363)
                    : StringTable.Lookup(-1905536716)
                : StringTable.Lookup(-1905536669)
        });
    }

    private static string GetAppName(AppBase app)
    {
        // Falls back to the runtime type name when GetName throws or returns null.
        return SafeGet(() => app.GetName()) ?? app.GetType().Name;
    }

    private static bool IsRemoteApp(AppBase app)
    {
        // A null app, or one whose IsLocalApp throws, counts as not remote.
        try
        {
            return app != null && !app.IsLocalApp;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static string GetAppKind(AppBase app)
    {
        // Sorts apps into three kinds: local apps, InBrowserApp instances, and all other remote
        // apps. It returns null for a null app or when a check throws.
        try
        {
            if (app == null)
                return null;
            if (app.IsLocalApp)
                return StringTable.Lookup(-1905547089);
            return app is InBrowserApp ? StringTable.Lookup(-1905545249) : StringTable.Lookup(-1905535433);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string SafeGet(Func<string> getter)
    {
        // Any exception from the getter is swallowed and becomes null, so one faulty display
        // property only blanks that field.
        try
        {
            return getter();
        }
        catch (Exception)
        {
            return null;
        }
    }

    private sealed class DialogLookup
    {
        public string Path;

        internal async Task<JObject> ActivateDialogAsync()
        {
            await Task.CompletedTask;
            // The main window is raised and the foreground window switched before the lookup, so
            // the dialog being activated ends up visible.
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null)
                GuiExtensions.BringToFront(mainWindow);

            FileOperations.SwitchToForegroundWindow();
            var dialog = FileOperations.FindDialog(Path);
            // Throws when no dialog matches Path; otherwise the result reports the activated
            // dialog's title and its view-model type name.
            if (dialog == null)
                throw new CodedException(StringTable.Lookup(-1905537963),
                    StringTable.Lookup(-1905535964) + Path + StringTable.Lookup(-1905535552));

            FileOperations.ActivateDialog(dialog);
            return McpEnvelope.Ok(new JObject
            {
                [StringTable.Lookup(-1905535506)] = SafeGet(() => dialog.Title),
                [StringTable.Lookup(-1905525955)] = dialog.GetType().Name
            });
        }
    }

    private sealed class TabCounter
    {
        /// <summary>
        /// CountTask and ListDialogsTask are static delegates rather than methods; both read
        /// FileOperations.GetDialogs freshly on each call.
        /// </summary>
        public static Func<Task<int>> CountTask = async () =>
        {
            await Task.CompletedTask;
            return FileOperations.GetDialogs().Count;
        };

        public static Func<Task<JObject>> ListDialogsTask = async () =>
        {
            await Task.CompletedTask;
            var windows = FileOperations.GetDialogs();
            var active = FileOperations.GetActiveDialog();
            var items = new JArray();
            // The index written for each dialog is its position in the current GetDialogs list,
            // and the active flag is a reference comparison with GetActiveDialog.
            for (var i = 0; i < windows.Count; i++)
            {
                var dv = windows[i];
                var cloud = dv as CloudBrowserViewModel;
                var item = new JObject
                {
                    [StringTable.Lookup(-1905535911)] = i,
                    [StringTable.Lookup(-1905525955)] = dv.GetType().Name,
                    [StringTable.Lookup(-1905535899)] = SafeGet(() => dv.Title),
                    [StringTable.Lookup(-1905535887)] = ReferenceEquals(dv, active)
                };
                // Only cloud browsers add extra fields. The folder path is added only when the
                // current folder has both an account and a model, and the split-view flag is
                // always added for them.
                if (cloud != null)
                {
                    var itemModel = cloud.Content?.CurrentFolder;
                    if (itemModel?.Account != null && itemModel.Model != null)
                        item[StringTable.Lookup(-1905525285)] = AccountPath.FormatPath(itemModel.Account, itemModel.Model.FullName);

                    item[StringTable.Lookup(-1905535873)] = cloud.IsSplitViewActive;
                }

                items.Add(item);
            }

            return McpEnvelope.Ok(new JObject
            {
                [StringTable.Lookup(-1905535985)] = items,
                [StringTable.Lookup(-1905535976)] = items.Count
            });
        };
    }

    private sealed partial class FileContext
    {
        public FileEntryBase Entry;
    }

    private sealed class CloseTabRequest
    {
        public string Title;

        internal async Task<JObject> CloseTabAsync()
        {
            await Task.CompletedTask;
            var dialog = FileOperations.FindDialog(Title);
            if (dialog == null)
                throw new CodedException(StringTable.Lookup(-1905537963),
                    StringTable.Lookup(-1905535964) + Title + StringTable.Lookup(-1905535552));

            // Refuses to close when one or no dialogs are open, so the last remaining tab cannot
            // be closed this way.
            if (FileOperations.GetDialogs().Count <= 1)
                throw new CodedException(StringTable.Lookup(-1905535489), StringTable.Lookup(-1905535604));

            // The title is captured before Close, because the dialog is read only before it is
            // closed.
            var closedTitle = SafeGet(() => dialog.Title);
            TabsControlManager.Instance.Close(dialog);
            return McpEnvelope.Ok(new JObject
            {
                [StringTable.Lookup(-1905535724)] = closedTitle,
                [StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905535697)
            });
        }
    }

    private sealed class OpenItemRequest
    {
        public FileEntryBase Entry;
        public string Target;
        public int TabCount;
        public AccountPath Location;
        public FileEntryBase Parent;
        public bool Flag;
        public CloudBrowserViewModel Browser;
        public AppBase App;

        /// <summary>
        /// Builds an item for Entry inside Browser and opens it with App when one is set, or with
        /// the browser's own OnOpenFile otherwise. Browser must be non-null, and the result is
        /// always true.
        /// </summary>
        internal async Task<bool> OpenFileAsync()
        {
            await Task.CompletedTask;
            var item = Browser.CreateItem(Entry);
            if (App != null)
                Browser.OpenAppForItem(App, item);
            else
                Browser.OnOpenFile(item);
            return true;
        }

        /// <summary>
        /// Returns null when there is no main window. TabCount records the dialog count from before
        /// OpenBrowserAsync runs, and the new browser receives Parent, a one-element list holding
        /// Entry, and Flag.
        /// </summary>
        internal async Task<CloudBrowserViewModel> CreateBrowserAsync()
        {
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow == null)
                return null;

            GuiExtensions.BringToFront(mainWindow);
            TabCount = FileOperations.GetDialogs().Count;
            return await FileOperations.OpenBrowserAsync(Location.GetAccount(), Parent,
                new List<FileEntryBase> { Entry }, Flag);
        }

        internal async Task<bool> CanOpenAsync()
        {
            await Task.CompletedTask;
            // Reports readiness only once the browser has a control, content and a current folder;
            // any one of them being null gives false.
            return ((DialogViewModel)Browser).Control != null && Browser.Content != null &&
                   Browser.Content.CurrentFolder != null;
        }
    }

    private sealed class FocusSplitViewRequest
    {
        public bool Close;
        public FileEntryBase Entry;
        public AccountBase Account;

        /// <summary>
        /// With Close set, this closes the split view of the active cloud browser; otherwise it
        /// shows Entry in a split view. Both branches raise the main window first and throw when no
        /// main window or no active cloud browser exists.
        /// </summary>
        internal async Task<JObject> FocusSplitViewAsync()
        {
            await Task.CompletedTask;
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow == null)
                throw new CodedException(StringTable.Lookup(-1905535305), StringTable.Lookup(-1905535417));

            GuiExtensions.BringToFront(mainWindow);
            FileOperations.SwitchToForegroundWindow();
            var dialog = FileOperations.GetActiveDialog();
            var browser = FileOperations.GetActiveCloudBrowser();
            if (browser == null)
                throw new CodedException(StringTable.Lookup(-1905535385), StringTable.Lookup(-1905535370));

            // True when the foreground dialog is something other than the cloud browser being
            // changed; the result then gets an extra flag and a message naming both titles.
            var otherDialogActive = dialog != null && !ReferenceEquals(dialog, browser);
            var title = SafeGet(() => ((DialogViewModel)browser).Title);
            if (Close)
            {
                // Closing when the split view is already inactive returns early without running
                // the toggle, since executing ToggleSplitViewCommand here would open the view
                // instead.
                if (!browser.IsSplitViewActive)
                    return McpEnvelope.Ok(new JObject
                    {
                        [StringTable.Lookup(-1905535873)] = false,
                        [StringTable.Lookup(-1905535433)] = title,
                        [StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905535039)
                    });

                browser.ToggleSplitViewCommand.Execute(null);
                return McpEnvelope.Ok(new JObject
                {
                    [StringTable.Lookup(-1905535873)] = false,
                    [StringTable.Lookup(-1905535433)] = title
                });
            }

            browser.ShowInSplitViewCommand.Execute(BrowserItem.Create(Entry));
            // The current folder is read after ShowInSplitViewCommand executes, so it reflects the
            // browser's state after the split view is shown.
            var currentFolder = browser.Content?.CurrentFolder;
            var result = new JObject
            {
                [StringTable.Lookup(-1905535873)] = true,
                [StringTable.Lookup(-1905535433)] = title,
                [StringTable.Lookup(-1905535003)] = currentFolder?.Account != null && currentFolder.Model != null
                    ? AccountPath.FormatPath(currentFolder.Account, currentFolder.Model.FullName)
                    : null,
                [StringTable.Lookup(-1905534994)] = AccountPath.FormatPath(Account, Entry.FullName),
                [StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905534982)
            };
            if (otherDialogActive)
            {
                result[StringTable.Lookup(-1905535138)] = true;
                result[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905535115) + SafeGet(() => dialog.Title) +
                                                          StringTable.Lookup(-1905535216) + title +
                                                          StringTable.Lookup(-1905536791);
            }

            return McpEnvelope.Ok(result);
        }
    }

    private sealed partial class AppItem
    {
        public AppBase App;
    }
}
