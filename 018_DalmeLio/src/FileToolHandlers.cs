/*
 * Backs a set of tool calls that report on storage accounts and their files, and the tool handlers
 * return their data wrapped by McpEnvelope.Ok as a JObject. Each path-based handler parses the
 * path with AccountPath.Parse, resolves the entry or folder through FileEntryOperations, then
 * works through the account's connection manager. Shared helpers such as BuildFileEntry,
 * FormatFileSize, ParseTypeFilter and ClampPageSize keep the output shapes and limits consistent.
 * The account report can probe each listed account in parallel within a fixed time budget and
 * retry slow or failed probes once. Folder search and size totals walk the tree recursively and
 * record folders whose listing fails instead of aborting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Encryption.Crypto;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

internal static class FileToolHandlers
{
    /// <summary>
    /// One time budget used throughout the probe logic: the whole parallel probe round waits at
    /// most this long, each retry waits this long, half of it (4000 ms) marks a probe as slow, and
    /// its whole seconds appear in report and timeout texts.
    /// </summary>
    private static readonly TimeSpan ProbeBudget = TimeSpan.FromSeconds(8);

    public static Task<JObject> ListAccounts()
    {
        // Passing false skips all network probes, so only locally known account data is reported.
        return BuildAccountsReport(false);
    }

    public static Task<JObject> BuildAccountsReport(bool includeQuota)
    {
        // With no accounts provider the report is built from an empty list and still succeeds,
        // with a zero count.
        var all = AccountsProvider.Instance == null
            ? new List<AccountBase>()
            : AccountsProvider.Instance.Accounts.ToList();

        // Probes run only when requested, and only for accounts passing IsForeignAccount, the same
        // filter the loop below applies, so each probe result has a matching row.
        var probes = includeQuota
            ? ProbeAccounts(all.Where(acc => FileEntryOperations.IsForeignAccount(acc.ID)).ToList())
            : null;

        var accounts = new JArray();
        var skipped = 0;

        // Accounts failing IsForeignAccount get no row; they are only counted so that a note can
        // be added at the end.
        foreach (var acc in all)
        {
            if (!FileEntryOperations.IsForeignAccount(acc.ID))
            {
                skipped++;
                continue;
            }

            // ResolveApi returns null instead of throwing, so an account whose API cannot be
            // obtained still gets a row, just without the capability fields.
            var api = ResolveApi(acc);

            var row = new JObject
            {
                [StringTable.Lookup(-1905548829)] = acc.ID,
                [StringTable.Lookup(-1905535899)] = acc.Title,
                [StringTable.Lookup(-1905555039)] = acc.ProviderDisplayName,
                [StringTable.Lookup(-1905555026)] = acc.ProviderName
            };
            // Value built by appending a fixed looked-up string to the account ID.
            row[StringTable.Lookup(-1905541871)] = acc.ID.ToString() + StringTable.Lookup(-1905557442);
            // True only when a local account exists and has this account's ID.
            row[StringTable.Lookup(-1905557047)] = AccountsProvider.Instance != null
                && AccountsProvider.Instance.LocalAccount != null
                && AccountsProvider.Instance.LocalAccount.ID == acc.ID;

            if (api != null)
            {
                row[StringTable.Lookup(-1905557033)] = api.SupportsItemIdReference;
                row[StringTable.Lookup(-1905557008)] = api.ShareByLinkSupport;
            }

            // Probe fields are added only for accounts present in the probe dictionary, which is
            // keyed by account ID.
            if (probes != null && probes.TryGetValue(acc.ID, out var probe))
            {
                row[StringTable.Lookup(-1905557109)] = probe.Succeeded;
                row[StringTable.Lookup(-1905557093)] = probe.ElapsedMs;
                // The retried marker is written only when true, so rows whose first probe stood
                // omit it.
                if (probe.Retried) row[StringTable.Lookup(-1905557073)] = true;
                // Error text and note appear only on rows whose final probe outcome is a failure.
                if (!probe.Succeeded)
                {
                    row[StringTable.Lookup(-1905557183)] = probe.ErrorMessage;
                    row[StringTable.Lookup(-1905557160)] = probe.Note;
                }
            }

            accounts.Add(row);
        }

        var data = new JObject
        {
            [StringTable.Lookup(-1905557146)] = accounts,
            [StringTable.Lookup(-1905535976)] = accounts.Count
        };

        // Summary counts appear only when probing was requested.
        if (probes != null)
        {
            var reachable = probes.Values.Count(v => v.Succeeded);
            var failed = probes.Values.Count(v => !v.Succeeded);
            data[StringTable.Lookup(-1905557129)] = probes.Values.Count(v => v.Retried);
            data[StringTable.Lookup(-1905557238)] = reachable;
            // The readable summary sentence is written only if at least one account answered; when
            // every probe failed, only the retry count and a reachable count of zero are emitted.
            if (reachable > 0)
            {
                data[StringTable.Lookup(-1905557213)] = failed;
                // Example: 3 reachable and 1 failed joins "3", the budget's 8 seconds and a clause
                // carrying "1"; with no failures a different fixed fragment replaces that clause.
                data[StringTable.Lookup(-1905557189)] = string.Concat(
                    reachable.ToString(),
                    StringTable.Lookup(-1905556784),
                    ((int)ProbeBudget.TotalSeconds).ToString(),
                    StringTable.Lookup(-1905556741),
                    failed > 0
                        ? StringTable.Lookup(-1905527563) + failed.ToString() + StringTable.Lookup(-1905556856)
                        : StringTable.Lookup(-1905538526),
                    StringTable.Lookup(-1905556492));
            }
        }
        if (skipped > 0)
        {
            data[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905556701);
        }

        return Task.FromResult(McpEnvelope.Ok(data));
    }

    /// <summary>
    /// Starts one probe per account on the thread pool, waits for all of them together up to
    /// ProbeBudget, turns stragglers into timeout failures, then passes the dictionary to
    /// RetryFailedProbes before returning it. A probe still running after the wait is not
    /// cancelled; whatever it produces later is not read.
    /// </summary>
    private static Dictionary<int, ProbeResult> ProbeAccounts(List<AccountBase> accounts)
    {
        var results = new Dictionary<int, ProbeResult>();
        var tasks = new List<KeyValuePair<AccountBase, Task<ProbeResult>>>();

        foreach (var acc in accounts)
        {
            var account = acc;
            // Each task stays paired with its account so results can be keyed by ID afterwards,
            // whatever order the tasks finish in.
            tasks.Add(new KeyValuePair<AccountBase, Task<ProbeResult>>(
                account, Task.Run(() => ProbeAccountAsync(account))));
        }

        // Wait with a timeout returns false rather than throwing when time runs out, so the first
        // round waits at most eight seconds however many accounts are probed.
        Task.WhenAll(tasks.Select(kv => kv.Value)).Wait(ProbeBudget);

        foreach (var kv in tasks)
        {
            var task = kv.Value;
            ProbeResult result;
            // Unfinished or faulted tasks become failures with ElapsedMs set to the full budget
            // (8000 ms) and an error text naming the budget's seconds.
            if (!task.IsCompleted || task.IsFaulted)
            {
                result = new ProbeResult
                {
                    Succeeded = false,
                    ElapsedMs = (long)ProbeBudget.TotalMilliseconds,
                    Note = StringTable.Lookup(-1905557460),
                    ErrorMessage = StringTable.Lookup(-1905550170)
                        + ((int)ProbeBudget.TotalSeconds).ToString()
                        + StringTable.Lookup(-1905550262)
                };
            }
            else
            {
                result = task.Result;
            }
            // Indexing by ID means a later account with the same ID replaces an earlier result.
            results[kv.Key.ID] = result;
        }

        // Retries change this same dictionary in place.
        RetryFailedProbes(accounts, results);
        return results;
    }

    /// <summary>
    /// Gives failed or slow probes one more sequential attempt, replacing a result only when the
    /// new probe succeeds and otherwise annotating the original. Retries are skipped entirely when
    /// none qualify or more than six do, which bounds the extra waiting at six budgets (48 s).
    /// </summary>
    private static void RetryFailedProbes(List<AccountBase> accounts, Dictionary<int, ProbeResult> results)
    {
        // 8000 ms / 2 = 4000 ms; a successful probe slower than that is retried as well.
        var slowThresholdMs = ProbeBudget.TotalMilliseconds / 2;
        var retries = accounts.Where(acc =>
            results.TryGetValue(acc.ID, out var r) && (!r.Succeeded || r.ElapsedMs > slowThresholdMs)).ToList();
        // Example: seven failing accounts means no retries at all, and the first-round results
        // stand.
        if (retries.Count == 0 || retries.Count > 6) return;

        // Retries run one after another, not in parallel.
        foreach (var acc in retries)
        {
            var account = acc;
            ProbeResult fresh;
            try
            {
                var task = Task.Run(() => ProbeAccountAsync(account));
                // A retry still running after the budget leaves the first-round result untouched,
                // without the retried marker.
                if (!task.Wait(ProbeBudget)) continue;
                fresh = task.Result;
            }
            catch (Exception)
            {
                // A retry that throws is treated the same way as one that timed out.
                continue;
            }

            // A successful retry replaces the entry wholesale, so its timing is that of the new
            // attempt.
            if (fresh.Succeeded)
            {
                fresh.Retried = true;
                fresh.ErrorMessage = null;
                results[account.ID] = fresh;
            }
            else
            {
                // For a failed retry the first-round object is edited in place; its Succeeded flag
                // and ElapsedMs are kept, so a slow success that then fails still reports success,
                // now with a note.
                var existing = results[account.ID];
                existing.Retried = true;
                existing.Note = StringTable.Lookup(-1905555060);
                // Prefers the retry's message, falls back to the first one, sanitizes it and
                // appends a fixed string.
                existing.ErrorMessage = SanitizeError(fresh.ErrorMessage ?? existing.ErrorMessage)
                    + StringTable.Lookup(-1905550332);
            }
        }
    }

    /// <summary>
    /// Measures reachability by listing the account's root folder; the stopwatch starts before the
    /// connection and API lookups, so the elapsed time includes them. Each failure path, exceptions
    /// included, returns a result with Succeeded left false instead of throwing.
    /// </summary>
    private static async Task<ProbeResult> ProbeAccountAsync(AccountBase account)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            var conn = ConnectionManagerProvider.GetConnectionManager(account);
            var api = ApiProvider.GetApi(account);
            // A missing connection manager or API is reported as a failure without contacting the
            // service.
            if (conn == null || api == null)
            {
                return new ProbeResult
                {
                    ElapsedMs = sw.ElapsedMilliseconds,
                    ErrorMessage = StringTable.Lookup(-1905554784)
                };
            }
            var root = api.GetRootFolder();
            if (root == null)
            {
                return new ProbeResult
                {
                    ElapsedMs = sw.ElapsedMilliseconds,
                    ErrorMessage = StringTable.Lookup(-1905554757)
                };
            }
            // The listing itself is discarded; only whether the call completes matters.
            await conn.GetFolderContent(root);
            return new ProbeResult
            {
                Succeeded = true,
                ElapsedMs = sw.ElapsedMilliseconds
            };
        }
        catch (Exception ex)
        {
            // Exception text goes through SanitizeError so the report holds a trimmed,
            // length-limited message.
            return new ProbeResult
            {
                ElapsedMs = sw.ElapsedMilliseconds,
                ErrorMessage = SanitizeError(ex.Message)
            };
        }
    }

    /// <summary>
    /// Blank input maps to a fixed placeholder; otherwise the looked-up regex replacement is
    /// applied and the result trimmed.
    /// </summary>
    private static string SanitizeError(string message)
    {
        if (string.IsNullOrWhiteSpace(message)) return StringTable.Lookup(-1905549940);
        var text = Regex.Replace(message, StringTable.Lookup(-1905549925), StringTable.Lookup(-1905538068)).Trim();
        // Example: a 200-character result keeps its first 157 characters followed by a fixed
        // suffix.
        if (text.Length > 160) return text.Substring(0, 157) + StringTable.Lookup(-1905554995);
        return text;
    }

    /// <summary>
    /// Reports storage usage for the account that owns the path; the entry is resolved first and
    /// passed to GetQuota.
    /// </summary>
    public static async Task<JObject> GetQuotaAsync(string path)
    {
        var target = AccountPath.Parse(path);
        var root = await FileEntryOperations.GetEntryAsync(target, true);
        var quota = await ConnectionManagerProvider.GetConnectionManager(target.GetAccount()).GetQuota(root);
        // A null quota is not an error: the reply marks quota as unavailable and adds a note.
        if (quota == null)
        {
            return McpEnvelope.Ok(new JObject
            {
                [StringTable.Lookup(-1905525266)] = target.GetAccount().Title,
                [StringTable.Lookup(-1905554866)] = false,
                [StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905554850)
            });
        }

        // For unlimited quotas the total is sent as null and the formatted total and free fields
        // get a fixed label; the used size is reported in both cases.
        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905525266)] = target.GetAccount().Title,
            [StringTable.Lookup(-1905554866)] = true,
            [StringTable.Lookup(-1905554934)] = quota.IsUnlimited,
            [StringTable.Lookup(-1905554918)] = quota.UsedSpace,
            [StringTable.Lookup(-1905554902)] = quota.IsUnlimited ? null : (JToken)quota.TotalSpace,
            [StringTable.Lookup(-1905554883)] = FormatFileSize(quota.UsedSpace),
            [StringTable.Lookup(-1905542967)] = quota.IsUnlimited ? StringTable.Lookup(-1905554934) : FormatFileSize(quota.TotalSpace),
            [StringTable.Lookup(-1905554490)] = quota.IsUnlimited ? StringTable.Lookup(-1905554934) : FormatFileSize(quota.FreeSpace)
        });
    }

    /// <summary>
    /// Lists one page of a folder's direct children, optionally filtered to files or folders.
    /// </summary>
    public static async Task<JObject> ListFolderPageAsync(string path, string type, int offset, int limit)
    {
        var target = AccountPath.Parse(path);
        var folder = await FileEntryOperations.GetDirectoryAsync(target);
        var items = await ConnectionManagerProvider.GetConnectionManager(target.GetAccount()).GetFolderContent(folder);

        // ParseTypeFilter returns '\0' for no filter and throws on unknown values, so a bad type
        // stops the call before any paging.
        var kind = ParseTypeFilter(type);
        if (kind == 'f')
            items = items.Where(f => !f.IsDirectory).ToList();
        else if (kind == 'd')
            items = items.Where(f => f.IsDirectory).ToList();

        // The total counts items after filtering and before paging.
        var total = items.Count;
        // A limit of zero or less falls back to 200; larger values are capped at 1000.
        var pageSize = ClampPageSize(limit, 200);
        // Negative offsets are treated as zero.
        var skip = Math.Max(0, offset);
        // Folders come first, then names in case-insensitive ordinal order; sorting happens before
        // Skip, so the offset indexes into the sorted list.
        var page = items
            .OrderByDescending(f => f.IsDirectory)
            .ThenBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
            .Skip(skip)
            .Take(pageSize)
            .ToList();

        var entries = new JArray();
        // The folder decides once whether full names are included for every row.
        var withFullName = AccountPath.HasFullName(folder);
        foreach (var item in page)
        {
            entries.Add(BuildFileEntry(target.GetAccount(), item, withFullName));
        }

        var data = new JObject
        {
            [StringTable.Lookup(-1905525285)] = AccountPath.ResolvePath(target.GetAccount(), folder, true),
            [StringTable.Lookup(-1905546742)] = entries,
            [StringTable.Lookup(-1905542967)] = total,
            [StringTable.Lookup(-1905544474)] = skip,
            [StringTable.Lookup(-1905555135)] = entries.Count
        };
        // A note is added when the folder has no full name.
        if (!withFullName)
        {
            data[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905555122);
        }
        // Example: total 450, offset 200, limit 0 gives 200 entries; 400 < 450, so a hint carrying
        // 200, 450 and the next offset 400 is added.
        if (skip + entries.Count < total)
        {
            data[StringTable.Lookup(-1905553967)] = string.Concat(
                StringTable.Lookup(-1905544589),
                entries.Count.ToString(),
                StringTable.Lookup(-1905544704),
                total.ToString(),
                StringTable.Lookup(-1905554703),
                (skip + entries.Count).ToString(),
                StringTable.Lookup(-1905554799));
        }
        return McpEnvelope.Ok(data);
    }

    /// <summary>
    /// Always asks BuildFileEntry for full names, then adds the account's title and both provider
    /// names.
    /// </summary>
    public static async Task<JObject> GetFileInfoAsync(string path)
    {
        var target = AccountPath.Parse(path);
        var entry = await FileEntryOperations.GetEntryAsync(target, true);
        var info = BuildFileEntry(target.GetAccount(), entry, true);
        info[StringTable.Lookup(-1905525266)] = target.GetAccount().Title;
        info[StringTable.Lookup(-1905555039)] = target.GetAccount().ProviderDisplayName;
        info[StringTable.Lookup(-1905555026)] = target.GetAccount().ProviderName;
        return McpEnvelope.Ok(info);
    }

    /// <summary>
    /// Searches a folder tree depth-first for entries whose name matches a wildcard query and whose
    /// kind passes the type filter, stopping at the result cap.
    /// </summary>
    public static async Task<JObject> SearchFilesAsync(string path, string query, string type, int maxDepth, int limit)
    {
        var target = AccountPath.Parse(path);
        var root = await FileEntryOperations.GetDirectoryAsync(target);
        // An empty or null query matches every name.
        var matcher = string.IsNullOrEmpty(query) ? null : new WildcardMatcher(query);
        var connection = ConnectionManagerProvider.GetConnectionManager(target.GetAccount());
        // Default cap is 100, maximum 1000.
        var maxResults = ClampPageSize(limit, 100);
        // A depth of zero or less means no depth limit.
        var depthLimit = maxDepth <= 0 ? int.MaxValue : maxDepth;
        var matches = new List<FileEntryBase>();
        var failedPaths = new List<string>();
        var kind = ParseTypeFilter(type);

        // The callback collects matches and returns true once the cap is reached; that true
        // travels up the recursion, stops the walk, and becomes the truncation flag, so it is set
        // whenever the cap is hit.
        var truncated = await ContainsMatchingFileAsync(connection, root, 0, depthLimit, entry =>
        {
            if (kind == 'f' && entry.IsDirectory) return false;
            if (kind == 'd' && !entry.IsDirectory) return false;
            if (matcher != null && !matcher.IsMatch(entry.Name)) return false;
            matches.Add(entry);
            return matches.Count >= maxResults;
        }, failedPaths);

        var results = new JArray();
        var withFullName = AccountPath.HasFullName(root);
        foreach (var match in matches)
        {
            results.Add(BuildFileEntry(target.GetAccount(), match, withFullName));
        }

        var data = new JObject
        {
            [StringTable.Lookup(-1905555816)] = AccountPath.ResolvePath(target.GetAccount(), root, true),
            [StringTable.Lookup(-1905553792)] = results,
            [StringTable.Lookup(-1905535976)] = results.Count
        };
        if (truncated)
        {
            data[StringTable.Lookup(-1905553967)] = StringTable.Lookup(-1905555803) + maxResults.ToString() + StringTable.Lookup(-1905555785);
        }
        // Folders that could not be listed are reported, the first 20 only.
        if (failedPaths.Count > 0)
        {
            data[StringTable.Lookup(-1905555520)] = new JArray(failedPaths.Take(20).Cast<object>().ToArray());
        }
        return McpEnvelope.Ok(data);
    }

    /// <summary>
    /// Totals sizes and counts for a whole folder tree and lists subfolder sizes down to the
    /// requested depth.
    /// </summary>
    public static async Task<JObject> GetFolderSizeAsync(string path, int maxDepth)
    {
        var target = AccountPath.Parse(path);
        var folder = await FileEntryOperations.GetDirectoryAsync(target);
        var connection = ConnectionManagerProvider.GetConnectionManager(target.GetAccount());
        var largeFolders = new List<KeyValuePair<string, long>>();
        // The depth only limits which subfolders are listed in the breakdown; CollectStatsAsync
        // always walks the whole tree. Zero or less yields no breakdown.
        var stats = await CollectStatsAsync(connection, folder, 0, maxDepth <= 0 ? 0 : maxDepth, largeFolders);

        var data = new JObject
        {
            [StringTable.Lookup(-1905525285)] = AccountPath.ResolvePath(target.GetAccount(), folder, true),
            [StringTable.Lookup(-1905543562)] = stats.TotalSize,
            [StringTable.Lookup(-1905542026)] = FormatFileSize(stats.TotalSize),
            [StringTable.Lookup(-1905548190)] = stats.FileCount,
            [StringTable.Lookup(-1905555657)] = stats.FolderCount
        };
        // Integer average, computed only when files exist so there is no division by zero.
        if (stats.FileCount > 0)
        {
            data[StringTable.Lookup(-1905557307)] = FormatFileSize(stats.TotalSize / stats.FileCount);
        }
        // The skipped count is the number of folders whose listing failed; their contents are
        // absent from the totals.
        if (stats.SkippedCount > 0)
        {
            data[StringTable.Lookup(-1905557285)] = stats.SkippedCount;
            data[StringTable.Lookup(-1905535710)] = stats.SkippedCount.ToString() + StringTable.Lookup(-1905557261);
        }
        if (largeFolders.Count > 0)
        {
            var folders = new JArray();
            // Largest first, at most 100 entries.
            foreach (var pair in largeFolders.OrderByDescending(kv => kv.Value).Take(100))
            {
                folders.Add(new JObject
                {
                    [StringTable.Lookup(-1905525706)] = pair.Key,
                    [StringTable.Lookup(-1905543562)] = pair.Value,
                    [StringTable.Lookup(-1905542026)] = FormatFileSize(pair.Value)
                });
            }
            data[StringTable.Lookup(-1905557475)] = folders;
        }
        return McpEnvelope.Ok(data);
    }

    /// <summary>
    /// Marks a file whose name IsEncrypted recognizes, adding the stripped name and fixed fields;
    /// folders and null inputs leave the result unchanged.
    /// </summary>
    private static void AddEncryptionInfo(JObject result, FileEntryBase entry)
    {
        if (result == null || entry == null || entry.IsDirectory) return;
        if (!DalmelioEncryptionContainer.IsEncrypted(entry.Name)) return;

        result[StringTable.Lookup(-1905556234)] = true;
        result[StringTable.Lookup(-1905556344)] = StripEncryptionSuffix(entry.Name);
        result[StringTable.Lookup(-1905556330)] = StringTable.Lookup(-1905556313);
        result[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905549915);
    }

    /// <summary>
    /// Removes six characters: at the end when the name ends with the first looked-up string, else
    /// at the last occurrence of the second one; names with neither come back unchanged, and both
    /// checks ignore case.
    /// </summary>
    private static string StripEncryptionSuffix(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;
        if (name.EndsWith(StringTable.Lookup(-1905549658), StringComparison.InvariantCultureIgnoreCase))
            return name.Substring(0, name.Length - 6);
        var index = name.LastIndexOf(StringTable.Lookup(-1905549643), StringComparison.InvariantCultureIgnoreCase);
        if (index >= 0) return name.Remove(index, 6);
        return name;
    }

    /// <summary>
    /// Returns a file's text, or only metadata and notes when text cannot or should not be
    /// returned.
    /// </summary>
    public static async Task<JObject> ReadFileContentAsync(string path, int maxChars, bool includeFullContent)
    {
        var target = AccountPath.Parse(path);
        var entry = await FileEntryOperations.GetEntryAsync(target, true);
        // Folders are rejected with a coded error that includes the requested path.
        if (entry.IsDirectory)
        {
            throw new CodedException(StringTable.Lookup(-1905536987),
                StringTable.Lookup(-1905525114) + path + StringTable.Lookup(-1905554477));
        }

        // Example: 0 gives 60000, 100000 gives 60000, 500 gives 500.
        var limit = maxChars <= 0 ? 60000 : Math.Min(maxChars, 60000);
        // Files of the local account are read in place; otherwise TransferRegistry supplies a
        // path.
        var localPath = GetLocalFilePath(target, entry);
        if (localPath == null)
        {
            localPath = await TransferRegistry.ResolveTransferPath(target, entry);
        }

        var result = new JObject
        {
            [StringTable.Lookup(-1905547424)] = entry.Name,
            [StringTable.Lookup(-1905541871)] = AccountPath.ResolvePath(target.GetAccount(), entry, true),
            [StringTable.Lookup(-1905543562)] = entry.Size,
            [StringTable.Lookup(-1905542026)] = FormatFileSize(entry.Size),
            [StringTable.Lookup(-1905554547)] = localPath
        };

        // Full-content mode returns the path and a note without reading any bytes.
        if (includeFullContent)
        {
            result[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905554531);
            return McpEnvelope.Ok(result);
        }

        // Files above 2 MiB (2097152 bytes) are not read unless the caller set maxChars
        // explicitly.
        if (entry.Size > 2097152L && maxChars <= 0)
        {
            result[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905554583) + FormatFileSize(entry.Size) + StringTable.Lookup(-1905554570);
            AddSourceInfo(result, target.GetAccount());
            return McpEnvelope.Ok(result);
        }

        // TryReadText fails both on read errors and on content with a zero byte in its first 8000
        // bytes; both cases are flagged here.
        if (!TryReadText(localPath, limit, out var text))
        {
            result[StringTable.Lookup(-1905556245)] = true;
            // Encryption is detected either by the container header in the local file or by the
            // file name.
            if (DalmelioEncryptionContainer.HasContainerMagic(localPath) || DalmelioEncryptionContainer.IsEncrypted(entry.Name))
            {
                result[StringTable.Lookup(-1905556234)] = true;
                result[StringTable.Lookup(-1905556344)] = StripEncryptionSuffix(entry.Name);
                result[StringTable.Lookup(-1905556330)] = StringTable.Lookup(-1905556313);
                result[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905556403);
            }
            else
            {
                result[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905556224);
            }
            AddSourceInfo(result, target.GetAccount());
            return McpEnvelope.Ok(result);
        }

        // TryReadText reads up to limit*4+4 bytes, so the decoded text can exceed limit; 240004
        // bytes of ASCII give 240004 characters, cut here to 60000 with a hint.
        if (text.Length > limit)
        {
            result[StringTable.Lookup(-1905553981)] = text.Substring(0, limit);
            result[StringTable.Lookup(-1905553967)] = StringTable.Lookup(-1905553951) + limit.ToString()
                + StringTable.Lookup(-1905555755) + FormatFileSize(entry.Size) + StringTable.Lookup(-1905555731);
        }
        else
        {
            result[StringTable.Lookup(-1905553981)] = text;
        }
        AddSourceInfo(result, target.GetAccount());
        return McpEnvelope.Ok(result);
    }

    /// <summary>
    /// Adds the account title, a flag set to true, and for any account other than the local one an
    /// extra message naming the account.
    /// </summary>
    private static void AddSourceInfo(JObject result, AccountBase account)
    {
        if (result == null || account == null) return;

        var isLocal = AccountsProvider.Instance != null
            && AccountsProvider.Instance.LocalAccount != null
            && AccountsProvider.Instance.LocalAccount.ID == account.ID;
        result[StringTable.Lookup(-1905549757)] = account.Title;
        result[StringTable.Lookup(-1905549739)] = true;
        if (!isLocal)
        {
            result[StringTable.Lookup(-1905549719)] = StringTable.Lookup(-1905549701) + account.Title + StringTable.Lookup(-1905549789);
        }
    }

    /// <summary>
    /// Checks that the account's API supports link sharing, and folder sharing when the entry is a
    /// folder, before asking the connection manager for a link.
    /// </summary>
    public static async Task<JObject> CreateShareLinkAsync(string path)
    {
        var target = AccountPath.Parse(path);
        var entry = await FileEntryOperations.GetEntryAsync(target, true);
        var api = ResolveApi(target.GetAccount());
        if (api == null || !api.ShareByLinkSupport)
        {
            throw new CodedException(StringTable.Lookup(-1905555506),
                StringTable.Lookup(-1905525114) + target.GetAccount().Title + StringTable.Lookup(-1905555486));
        }
        if (entry.IsDirectory && !api.ShareByLinkSupportsFolders)
        {
            throw new CodedException(StringTable.Lookup(-1905555506),
                StringTable.Lookup(-1905525114) + target.GetAccount().Title + StringTable.Lookup(-1905555578));
        }

        var link = await ConnectionManagerProvider.GetConnectionManager(target.GetAccount()).GetShareLink(entry);
        // A null or empty link becomes a coded error.
        if (string.IsNullOrEmpty(link))
        {
            throw new CodedException(StringTable.Lookup(-1905555533), StringTable.Lookup(-1905555644));
        }

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905541871)] = AccountPath.ResolvePath(target.GetAccount(), entry, true),
            [StringTable.Lookup(-1905547424)] = entry.Name,
            [StringTable.Lookup(-1905525309)] = link,
            [StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905555608)
        });
    }

    /// <summary>
    /// Builds the common JSON shape for one entry, reused by listing, search and info.
    /// </summary>
    public static JObject BuildFileEntry(AccountBase account, FileEntryBase entry, bool withFullName)
    {
        // The full name is emitted only if both caller and entry allow it; otherwise the key holds
        // null.
        var includeFullName = withFullName && AccountPath.HasFullName(entry);
        var result = new JObject
        {
            [StringTable.Lookup(-1905547424)] = entry.Name,
            [StringTable.Lookup(-1905525706)] = includeFullName ? entry.FullName : null,
            [StringTable.Lookup(-1905541871)] = AccountPath.ResolvePath(account, entry, withFullName),
            [StringTable.Lookup(-1905549480)] = entry.IsDirectory
        };

        // Folders skip size, MIME type, extension and encryption info.
        if (!entry.IsDirectory)
        {
            result[StringTable.Lookup(-1905543562)] = entry.Size;
            result[StringTable.Lookup(-1905542026)] = FormatFileSize(entry.Size);
            result[StringTable.Lookup(-1905549462)] = entry.MimeType;
            result[StringTable.Lookup(-1905549449)] = entry.Extension;
            AddEncryptionInfo(result, entry);
        }

        // Timestamps are converted to UTC and formatted with a shared looked-up format.
        if (entry.LastModification.HasValue)
        {
            result[StringTable.Lookup(-1905549561)] = entry.LastModification.Value.ToUniversalTime().ToString(StringTable.Lookup(-1905554180));
        }
        if (entry.CreatedTime.HasValue)
        {
            result[StringTable.Lookup(-1905542278)] = entry.CreatedTime.Value.ToUniversalTime().ToString(StringTable.Lookup(-1905554180));
        }

        var api = ResolveApi(account);
        // Item ID and ID-based path appear only for APIs supporting item-ID references and entries
        // that have an ID.
        if (api != null && api.SupportsItemIdReference && !string.IsNullOrEmpty(entry.ID))
        {
            result[StringTable.Lookup(-1905548829)] = entry.ID;
            result[StringTable.Lookup(-1905549548)] = AccountPath.FormatItemPath(account, entry.ID);
        }
        return result;
    }

    /// <summary>
    /// Formats byte counts in 1024 steps.
    /// </summary>
    public static string FormatFileSize(long size)
    {
        // Negative sizes map to a fixed text.
        if (size < 0L) return StringTable.Lookup(-1905539270);
        if (size < 1024L) return size.ToString() + StringTable.Lookup(-1905549530);

        var units = new[]
        {
            StringTable.Lookup(-1905549519),
            StringTable.Lookup(-1905549512),
            StringTable.Lookup(-1905551165),
            StringTable.Lookup(-1905551158),
            StringTable.Lookup(-1905551147)
        };
        double value = size;
        var unit = -1;
        // Example: 1536 becomes 1.5 with units[0]; 5368709120 is divided three times to 5 with
        // units[2]. The loop stops at the last unit, so larger values show more than 1024 of it.
        while (value >= 1024d && unit < units.Length - 1)
        {
            value /= 1024d;
            unit++;
        }
        // Values under 10 use a different looked-up number format than larger ones.
        return value.ToString(value < 10d ? StringTable.Lookup(-1905551132) : StringTable.Lookup(-1905551140))
            + StringTable.Lookup(-1905538068) + units[unit];
    }

    /// <summary>
    /// Trims and lowercases first, so aliases match regardless of case or surrounding spaces; blank
    /// input means no filter.
    /// </summary>
    private static char ParseTypeFilter(string type)
    {
        if (string.IsNullOrWhiteSpace(type)) return '\0';

        var kind = type.Trim().ToLowerInvariant();
        if (kind == "f"
            || kind == StringTable.Lookup(-1905536609)
            || kind == StringTable.Lookup(-1905548190))
        {
            return 'f';
        }
        if (kind == "d"
            || kind == StringTable.Lookup(-1905551122)
            || kind == StringTable.Lookup(-1905551109)
            || kind == StringTable.Lookup(-1905525285)
            || kind == StringTable.Lookup(-1905555657))
        {
            return 'd';
        }
        // Unrecognized non-blank input throws a coded error naming the value.
        throw new CodedException(StringTable.Lookup(-1905547005),
            StringTable.Lookup(-1905525114) + type + StringTable.Lookup(-1905551227));
    }

    /// <summary>
    /// Example: 0 with fallback 200 gives 200; 5000 gives 1000; 50 stays 50.
    /// </summary>
    public static int ClampPageSize(int requested, int fallback)
    {
        if (requested <= 0) return fallback;
        return Math.Min(requested, 1000);
    }

    /// <summary>
    /// A null account or any exception from ApiProvider yields null, so callers must handle a
    /// missing API.
    /// </summary>
    public static ApiBase ResolveApi(AccountBase account)
    {
        try
        {
            return account == null ? null : ApiProvider.GetApi(account);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Resolves from the shared Autofac container.
    /// </summary>
    public static T Resolve<T>()
    {
        return ContainerService.GetContainer().Resolve<T>();
    }

    /// <summary>
    /// Gives a direct disk path only for plain files of the local account that exist after
    /// normalization; any other case or exception gives null so the caller falls back to
    /// TransferRegistry.
    /// </summary>
    private static string GetLocalFilePath(AccountPath target, FileEntryBase entry)
    {
        try
        {
            if (target == null || !target.IsLocalAccount() || entry == null || entry.IsDirectory) return null;
            if (entry.Type != StorageEntryType.File) return null;

            var fullPath = TransferRegistry.NormalizeRelativePath(entry.FullName);
            return !string.IsNullOrEmpty(fullPath) && File.Exists(fullPath) ? fullPath : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Depth-first walk calling matcher on each entry; it returns true as soon as matcher does,
    /// which stops every outer level too. A folder whose listing throws is added to failedPaths and
    /// counts as having no match.
    /// </summary>
    private static async Task<bool> ContainsMatchingFileAsync(ConnectionManagerBase connection, FileEntryBase folder,
        int depth, int maxDepth, Func<FileEntryBase, bool> matcher, List<string> failedPaths)
    {
        List<FileEntryBase> items;
        try
        {
            items = await connection.GetFolderContent(folder);
        }
        catch (Exception)
        {
            failedPaths.Add(folder.FullName);
            return false;
        }

        foreach (var item in items)
        {
            // Matcher runs on folders as well, before descending into them.
            if (matcher(item)) return true;
            // Descends only while depth+1 < maxDepth: with maxDepth 1 only the start folder's
            // items are checked, with 2 one level of subfolders too.
            if (item.IsDirectory && depth + 1 < maxDepth)
            {
                if (await ContainsMatchingFileAsync(connection, item, depth + 1, maxDepth, matcher, failedPaths))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Recursively sums a folder's subtree; each call returns its own stats and the parent adds
    /// them up.
    /// </summary>
    private static async Task<FolderStats> CollectStatsAsync(ConnectionManagerBase connection, FileEntryBase folder,
        int depth, int maxDepth, List<KeyValuePair<string, long>> largeFolders)
    {
        var stats = new FolderStats();
        List<FileEntryBase> items;
        try
        {
            items = await connection.GetFolderContent(folder);
        }
        catch (Exception)
        {
            // A failed listing counts as one skipped folder with zero sizes.
            stats.SkippedCount = 1;
            return stats;
        }

        foreach (var item in items)
        {
            if (item.IsDirectory)
            {
                var child = await CollectStatsAsync(connection, item, depth + 1, maxDepth, largeFolders);
                stats.TotalSize += child.TotalSize;
                stats.FileCount += child.FileCount;
                // The +1 counts the child folder itself alongside its descendants.
                stats.FolderCount += child.FolderCount + 1;
                stats.SkippedCount += child.SkippedCount;
                // Records only folders within maxDepth levels below the start, and none when
                // maxDepth is 0; maxDepth 1 records immediate subfolders only.
                if (maxDepth > 0 && depth + 1 <= maxDepth)
                {
                    largeFolders.Add(new KeyValuePair<string, long>(item.FullName, child.TotalSize));
                }
            }
            else
            {
                stats.TotalSize += item.Size;
                stats.FileCount++;
            }
        }
        return stats;
    }

    /// <summary>
    /// Reads a bounded prefix of the file and decodes it as UTF-16 when a byte order mark is
    /// present, otherwise as UTF-8; returns false for content that looks binary or on any error.
    /// </summary>
    private static bool TryReadText(string path, int maxChars, out string text)
    {
        text = null;
        try
        {
            // Four bytes is the longest UTF-8 encoding of one code point, plus four spare; 60000
            // characters allow 240004 bytes.
            var maxBytes = maxChars * 4L + 4L;
            byte[] buffer;
            // FileShare.ReadWrite lets the read proceed while another process holds the file open
            // for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var length = (int)Math.Min(stream.Length, maxBytes);
                buffer = new byte[length];
                var read = 0;
                // Read may return fewer bytes than asked, so it loops until the buffer is full or
                // the stream ends.
                while (read < length)
                {
                    var count = stream.Read(buffer, read, length - read);
                    if (count <= 0) break;
                    read += count;
                }
                // Shrinks the buffer if the file ended early.
                if (read != length) Array.Resize(ref buffer, read);
            }

            // FF FE is the UTF-16 little-endian byte order mark; it is skipped before decoding.
            if (buffer.Length >= 2 && buffer[0] == 0xFF && buffer[1] == 0xFE)
            {
                text = new UnicodeEncoding(false, false).GetString(buffer, 2, buffer.Length - 2);
                return true;
            }
            // FE FF is the big-endian mark.
            if (buffer.Length >= 2 && buffer[0] == 0xFE && buffer[1] == 0xFF)
            {
                text = new UnicodeEncoding(true, false).GetString(buffer, 2, buffer.Length - 2);
                return true;
            }

            // UTF-16 was handled above, so a zero byte in the first 8000 bytes is taken as binary
            // content.
            var probeLength = Math.Min(buffer.Length, 8000);
            for (var i = 0; i < probeLength; i++)
            {
                if (buffer[i] == 0) return false;
            }

            // Invalid UTF-8 sequences are replaced rather than thrown since throwOnInvalidBytes is
            // false; a leading UTF-8 BOM decodes to U+FEFF and is removed.
            text = new UTF8Encoding(false, false).GetString(buffer);
            if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Mutable result of one probe; RetryFailedProbes edits instances in place.
    /// </summary>
    private sealed class ProbeResult
    {
        public bool Succeeded;
        public long ElapsedMs;
        public string ErrorMessage;
        public bool Retried;
        /// <summary>
        /// Default note, the same looked-up text the timeout result in ProbeAccounts sets.
        /// </summary>
        public string Note = StringTable.Lookup(-1905557460);
    }

    /// <summary>
    /// Accumulator returned by each CollectStatsAsync call and summed into its parent's.
    /// </summary>
    private sealed class FolderStats
    {
        public long TotalSize;
        public int FileCount;
        public int FolderCount;
        public int SkippedCount;
    }
}
