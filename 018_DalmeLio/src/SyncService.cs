using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Models.Sync;
using DalmeLio.Requests.Services;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

/// <summary>
/// The automation tools on the sync pairings (ISyncRequestsService; the sync of 037 keeps a source and a target
/// folder paired): list the pairings of an account, read one, remove one.
/// </summary>
internal static class SyncService
{
    /// <summary>
    /// The pairing with the id; with <paramref name="remove"/> it is removed (only while the MCP write setting is on).
    /// </summary>
    public static async Task<JObject> RunAsync(string id, bool remove)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905543187));
        }

        ISyncRequestsService service = FileToolHandlers.Resolve<ISyncRequestsService>();
        SyncItem item = (await service.GetAll() ?? new List<SyncItem>()).FirstOrDefault(s => string.Equals(s.Id, id.Trim(), StringComparison.OrdinalIgnoreCase));
        if (item == null)
        {
            throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905525114) + id + StringTable.Lookup(-1905547971));
        }

        JObject result = Describe(item);
        if (remove)
        {
            if (!McpEnvironment.WriteEnabled)
            {
                return McpEnvelope.Fail(StringTable.Lookup(-1905562354), StringTable.Lookup(-1905562331));
            }
            await service.Remove(item.Id);
            result["removed"] = true;
        }
        return McpEnvelope.Ok(result);
    }

    /// <summary>
    /// The pairings whose source or target folder is on the account (0: every account), newest first, at most
    /// <paramref name="limit"/> (ClampPageSize, 50 by default).
    /// </summary>
    public static async Task<JObject> RunAsync(int accountId, int limit)
    {
        List<SyncItem> items = (await FileToolHandlers.Resolve<ISyncRequestsService>().GetAll() ?? new List<SyncItem>())
            .Where(s => accountId == 0 || IsOnAccount(s.SourceFolder ?? s.SourceParentFolder, accountId) || IsOnAccount(s.TargetFolder ?? s.TargetParentFolder, accountId))
            .OrderByDescending(s => s.Added)
            .ToList();
        int max = FileToolHandlers.ClampPageSize(limit, 50);
        JArray page = new JArray(items.Take(max).Select(Describe).ToArray());
        return McpEnvelope.Ok(new JObject
        {
            ["items"] = page,
            ["count"] = page.Count,
            ["total"] = items.Count
        });
    }

    private static bool IsOnAccount(FileEntryBase folder, int accountId)
    {
        return folder != null && folder.AccountId == accountId;
    }

    private static JObject Describe(SyncItem item)
    {
        return new JObject
        {
            ["id"] = item.Id,
            ["added"] = item.Added.ToUniversalTime().ToString(StringTable.Lookup(-1905554180)),
            ["source"] = DescribeFolder(item.SourceFolder ?? item.SourceParentFolder),
            ["target"] = DescribeFolder(item.TargetFolder ?? item.TargetParentFolder)
        };
    }

    private static JToken DescribeFolder(FileEntryBase folder)
    {
        if (folder == null)
        {
            return JValue.CreateNull();
        }
        AccountBase account = AccountsProvider.Instance?.Get(folder.AccountId);
        return new JObject
        {
            ["path"] = account == null || !FileEntryOperations.IsForeignAccount(folder.AccountId) ? folder.FullName : AccountPath.ResolvePath(account, folder, true),
            ["account"] = account?.Title
        };
    }
}
