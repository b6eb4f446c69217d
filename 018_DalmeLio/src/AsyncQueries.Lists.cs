using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Models.RecentFiles;
using DalmeLio.Requests.Services;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

/// <summary>
/// The favorites and recent-files tools: list the favorites, add or remove one, list the recently opened files.
/// Entries of accounts the tools may not reach are left out (BuildOpenFileSnippet).
/// </summary>
internal static partial class AsyncQueries
{
    /// <summary>
    /// The favorites (IFavoritesService), at most <paramref name="limit"/> (ClampPageSize, 50 by default).
    /// </summary>
    public static async Task<JObject> GetAccountFilesAsync(int limit)
    {
        List<FileEntryBase> favorites = await FileToolHandlers.Resolve<IFavoritesService>().GetAll() ?? new List<FileEntryBase>();
        int max = FileToolHandlers.ClampPageSize(limit, 50);

        JArray items = new JArray();
        foreach (FileEntryBase favorite in favorites)
        {
            if (items.Count >= max)
                break;
            JObject item = favorite == null ? null : BuildOpenFileSnippet(favorite);
            if (item != null)
                items.Add(item);
        }

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905535985)] = items,
            [StringTable.Lookup(-1905535976)] = items.Count
        });
    }

    /// <summary>
    /// Adds the item at the path to the favorites (nothing changes when it is one already).
    /// </summary>
    public static async Task<JObject> GetFavoriteEntryAsync(string path)
    {
        AccountPath location = AccountPath.Parse(path);
        FileEntryBase entry = await FileEntryOperations.GetEntryAsync(location, true);
        IFavoritesService favorites = FileToolHandlers.Resolve<IFavoritesService>();

        if (!await favorites.IsAddedToFavorites(entry))
            await favorites.AddToFavorites(entry);

        JObject result = FileToolHandlers.BuildFileEntry(location.GetAccount(), entry, true);
        result[StringTable.Lookup(-1905554208)] = true;
        return McpEnvelope.Ok(result);
    }

    /// <summary>
    /// Removes the item at the path from the favorites; fails when it is not one.
    /// </summary>
    public static async Task<JObject> GetFileDetailsAsync(string path)
    {
        AccountPath location = AccountPath.Parse(path);
        FileEntryBase entry = await FileEntryOperations.GetEntryAsync(location, true);
        IFavoritesService favorites = FileToolHandlers.Resolve<IFavoritesService>();

        if (!await favorites.IsAddedToFavorites(entry))
            throw new CodedException(StringTable.Lookup(-1905537963),
                StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905547971));

        await favorites.RemoveFromFavorites(entry);

        JObject result = FileToolHandlers.BuildFileEntry(location.GetAccount(), entry, true);
        result[StringTable.Lookup(-1905554208)] = false;
        return McpEnvelope.Ok(result);
    }

    /// <summary>
    /// The recently opened files, newest first, at most <paramref name="limit"/> (ClampPageSize, 50 by default), each
    /// with the app it was opened with.
    /// </summary>
    public static async Task<JObject> GetRecentItemsAsync(int limit)
    {
        List<RecentFileItem> recent = await FileToolHandlers.Resolve<IRecentFilesRequestsService>().GetAll() ?? new List<RecentFileItem>();
        int max = FileToolHandlers.ClampPageSize(limit, 50);

        JArray items = new JArray();
        foreach (RecentFileItem recentFile in recent.Where(r => r?.File != null).OrderByDescending(r => r.Added))
        {
            if (items.Count >= max)
                break;
            JObject item = BuildOpenFileSnippet(recentFile.File);
            if (item == null)
                continue;
            item[StringTable.Lookup(-1905549561)] = recentFile.Added.ToUniversalTime().ToString(StringTable.Lookup(-1905554180));
            if (recentFile.App != null)
                item[StringTable.Lookup(-1905535921)] = recentFile.App.Name;
            items.Add(item);
        }

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905535985)] = items,
            [StringTable.Lookup(-1905535976)] = items.Count
        });
    }
}
