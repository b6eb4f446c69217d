using System;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Apps;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.ViewModels.Browser;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

internal static partial class AppFileOpener
{
    /// <summary>
    /// Opens the file at the path in a browser tab with the named app (one ListOpenersAsync lists), or with the
    /// browser's default open action when no app is named. With <paramref name="newTab"/> a new tab is opened for
    /// its folder; otherwise a tab already showing the folder is reused.
    /// </summary>
    public static async Task<JObject> OpenPathAsync(string path, string appName, bool newTab)
    {
        var location = AccountPath.Parse(path);
        var request = new OpenItemRequest
        {
            Location = location,
            Target = appName,
            Flag = !newTab
        };
        request.Entry = await FileEntryOperations.GetEntryAsync(location, true);
        if (request.Entry.IsDirectory)
            throw new CodedException(StringTable.Lookup(-1905536987),
                StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905536972));

        request.Parent = await FileEntryOperations.GetEntryAsync(
            location.WithPath(FileOperations.GetParentPath(request.Entry.FullName)), true);

        if (!string.IsNullOrWhiteSpace(appName))
        {
            var context = new FileContext { Entry = request.Entry };
            var apps = await Task.Run(() => context.GetApps());
            request.App = apps.Where(IsRemoteApp).FirstOrDefault(app =>
                string.Equals(GetAppName(app), appName.Trim(), StringComparison.OrdinalIgnoreCase));
            if (request.App == null)
                throw new CodedException(StringTable.Lookup(-1905537963),
                    StringTable.Lookup(-1905525114) + appName + StringTable.Lookup(-1905547971));
        }

        request.Browser = await McpEnvironment.RunOnUiThreadAsync(async () =>
        {
            FileOperations.EnsureInitialized();
            if (newTab)
            {
                request.TabCount = FileOperations.GetDialogs().Count;
                return FileOperations.OpenNewBrowser(request.Parent, new System.Collections.Generic.List<FileEntryBase> { request.Entry });
            }
            return await request.CreateBrowserAsync();
        });
        if (request.Browser == null)
            throw new CodedException(StringTable.Lookup(-1905535305), StringTable.Lookup(-1905535417));

        // A new tab lists its folder after it is shown; the item opens once the browser has its content.
        var ready = false;
        for (var attempt = 0; attempt < 50 && !ready; attempt++)
        {
            ready = await McpEnvironment.RunOnUiThreadAsync(request.CanOpenAsync);
            if (!ready)
                await Task.Delay(100);
        }
        if (!ready)
            throw new CodedException(StringTable.Lookup(-1905562033), StringTable.Lookup(-1905535417));

        await McpEnvironment.RunOnUiThreadAsync(request.OpenFileAsync);
        var tabCount = await McpEnvironment.RunOnUiThreadAsync(TabCounter.CountTask);

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905536609)] = AccountPath.ResolvePath(location.GetAccount(), request.Entry, true),
            [StringTable.Lookup(-1905535921)] = request.App == null ? null : GetAppName(request.App),
            [StringTable.Lookup(-1905535433)] = SafeGet(() => ((NeatView.ViewModels.DialogViewModel)request.Browser).Title),
            [StringTable.Lookup(-1905535976)] = tabCount,
            [StringTable.Lookup(-1905535887)] = tabCount > request.TabCount
        });
    }

    /// <summary>
    /// The open tabs of the main window (index, type, title, active, and a browser's folder and split view).
    /// </summary>
    public static async Task<JObject> ListTabsAsync()
    {
        return await McpEnvironment.RunOnUiThreadAsync(async () =>
        {
            FileOperations.EnsureInitialized();
            return await TabCounter.ListDialogsTask();
        });
    }

    /// <summary>
    /// Brings the main window forward and selects the tab found by index or title (FileOperations.FindDialog).
    /// </summary>
    public static async Task<JObject> ActivateTabAsync(string window)
    {
        var lookup = new DialogLookup { Path = window };
        return await McpEnvironment.RunOnUiThreadAsync(async () =>
        {
            FileOperations.EnsureInitialized();
            return await lookup.ActivateDialogAsync();
        });
    }

    /// <summary>
    /// Closes the tab found by index or title; the last tab stays.
    /// </summary>
    public static async Task<JObject> CloseTabAsync(string window)
    {
        var request = new CloseTabRequest { Title = window };
        return await McpEnvironment.RunOnUiThreadAsync(async () =>
        {
            FileOperations.EnsureInitialized();
            return await request.CloseTabAsync();
        });
    }

    /// <summary>
    /// Shows the item at the path in the split view of the active browser tab, or closes the split view when
    /// <paramref name="close"/> is set (then no path is needed).
    /// </summary>
    public static async Task<JObject> ShowItemAsync(string path, bool close)
    {
        var request = new FocusSplitViewRequest { Close = close };
        if (!close)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605612));

            var location = AccountPath.Parse(path);
            request.Account = location.GetAccount();
            request.Entry = await FileEntryOperations.GetEntryAsync(location, true);
        }

        return await McpEnvironment.RunOnUiThreadAsync(request.FocusSplitViewAsync);
    }
}
