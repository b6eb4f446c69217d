/*
 * Keeps a registry of file transfers keyed by generated ids, so callers can start one, poll it,
 * wait on it with a time limit and cancel it. CreateEntry files each TransferEntry in the shared
 * Entries map under SyncRoot. Status queries read that map under the same lock, then build JSON
 * outside it. A TransferEntry holds its live Transfer until SetState or SetError records a final
 * state. After that its status adds failed items, result paths, renamed entries and a comparison
 * of folder sizes. WatchForStall polls a running entry in the background and stops it once its
 * byte count stops moving.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Transfers;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

internal static partial class TransferRegistry
{
  /// <summary>
  /// Counter for transfer ids; CreateEntry increments it before use, so the first id ends in 1.
  /// </summary>
  private static int nextId;
  private static readonly object SyncRoot = new object();
  /// <summary>
  /// Every transfer by id. Reads and writes happen inside lock(SyncRoot), and PruneTransfers relies
  /// on its caller holding that lock.
  /// </summary>
  private static readonly Dictionary<string, TransferEntry> Entries = new Dictionary<string, TransferEntry>();
  private static readonly TimeSpan MaxTransferAge = TimeSpan.FromHours(2.0);
  /// <summary>
  /// A stall is declared when transferred bytes stay unchanged this long while the transfer is
  /// actively running; StopWithReason reports the whole seconds, here 90.
  /// </summary>
  private static readonly TimeSpan StallTimeout = TimeSpan.FromSeconds(90.0);

  public static async Task<JObject> StartTimedTransfer(
    List<FileEntryBase> entries,
    FileEntryBase folder,
    bool recursive,
    string targetPath,
    string[] names,
    TimeSpan timeout)
  {
    // The start result is read with the same key BuildStatus uses for the entry id. A result
    // without an id is returned unchanged, since there is nothing to poll.
    JObject result = await StartFolderTransfer(entries, folder, recursive, targetPath, names, (Action<Transfer>) null);
    JToken idToken = result[StringTable.Lookup(-1905551989)];
    string transferId = idToken == null ? (string) null : idToken.ToString();
    if (string.IsNullOrEmpty(transferId))
      return result;
    // Polls every 250 ms until the deadline; a 10-second timeout gives about 40 checks.
    DateTime deadline = DateTime.UtcNow + timeout;
    while (DateTime.UtcNow < deadline)
    {
      TransferEntry entry;
      lock (SyncRoot)
      {
        // The entry can vanish once PruneTransfers removes it from Entries; the original start
        // result is then returned as is.
        if (!Entries.TryGetValue(transferId, out entry))
          return result;
      }
      // Finished before the deadline: returns the final status, which for a non-completed end
      // includes the folder change report.
      if (!entry.IsRunning())
        return McpEnvelope.Ok(await entry.GetStatusAsync(false));
      await Task.Delay(250);
    }
    JObject timedOut = McpEnvelope.Ok(await GetTransferStatus(transferId, false));
    // Still running at the deadline: the status is returned with a note built from the whole
    // seconds of the timeout, so 30.5 s shows as 30.
    timedOut[StringTable.Lookup(-1905535710)] = (JToken) (StringTable.Lookup(-1905606568) + ((int) timeout.TotalSeconds).ToString() + StringTable.Lookup(-1905606541));
    return timedOut;
  }

  /// <summary>
  /// Fires a background task and returns at once. It checks every 5 seconds, so a stall is acted on
  /// between 90 and about 95 seconds after the last progress.
  /// </summary>
  private static void WatchForStall(TransferEntry entry)
  {
    Task.Run(async () =>
    {
      try
      {
        while (entry.IsRunning())
        {
          await Task.Delay(TimeSpan.FromSeconds(5.0));
          if (!entry.IsRunning())
            break;
          if (entry.IsStalled(StallTimeout))
          {
            // StopWithReason marks the entry as stalled before it stops it, so later status reads
            // report the cause.
            entry.StopWithReason((int) StallTimeout.TotalSeconds);
            break;
          }
        }
      }
      catch (Exception)
      {
      }
    });
  }

  /// <summary>
  /// With an id, returns that entry's status or throws a coded not-found error. With no id, returns
  /// every entry, newest first by the cached start-time selector, filtered by ListFilter.Matches,
  /// along with a count.
  /// </summary>
  public static async Task<JObject> GetTransferStatus(string transferId, bool includeAll)
  {
    ListFilter filter = new ListFilter() { activeOnly = !includeAll };
    TransferEntry entry = (TransferEntry) null;
    List<TransferEntry> list = (List<TransferEntry>) null;
    lock (SyncRoot)
    {
      // PruneTransfers runs here, while the lock is held.
      PruneTransfers();
      if (!string.IsNullOrWhiteSpace(transferId))
      {
        if (!Entries.TryGetValue(transferId, out entry))
          throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905605195) + transferId + StringTable.Lookup(-1905547971));
      }
      else
        list = Entries.Values.OrderByDescending(DelegateCache.startTimeSelector ?? (DelegateCache.startTimeSelector = new Func<TransferEntry, DateTime>(DelegateCache.Instance.SelectStartTime))).Where(new Func<TransferEntry, bool>(filter.Matches)).ToList();
    }
    if (entry != null)
      return McpEnvelope.Ok(await entry.GetStatusAsync(false));
    JArray items = new JArray();
    foreach (TransferEntry item in list)
    {
      JObject itemStatus = await item.GetStatusAsync(false);
      items.Add((JToken) itemStatus);
    }
    return McpEnvelope.Ok(new JObject()
    {
      [StringTable.Lookup(-1905606427)] = (JToken) items,
      [StringTable.Lookup(-1905535976)] = (JToken) items.Count,
      [StringTable.Lookup(-1905535710)] = (JToken) StringTable.Lookup(-1905606411)
    });
  }

  public static async Task<JObject> CancelTransfer(string transferId)
  {
    // A blank id is rejected with its own coded error before the map lookup.
    if (string.IsNullOrWhiteSpace(transferId))
      throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605149));
    TransferEntry entry;
    lock (SyncRoot)
    {
      if (!Entries.TryGetValue(transferId, out entry))
        throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905605195) + transferId + StringTable.Lookup(-1905547971));
    }
    // An entry that has already finished is not stopped again; its status is returned with the
    // flag set to false.
    if (!entry.IsRunning())
    {
      JObject status = await entry.GetStatusAsync(false);
      status[StringTable.Lookup(-1905605295)] = (JToken) false;
      status[StringTable.Lookup(-1905535710)] = (JToken) StringTable.Lookup(-1905605279);
      return McpEnvelope.Ok(status);
    }
    // Requests the stop, then reads the status after a 750 ms pause; the flag is set to true even
    // if the entry has not yet reached a final state.
    entry.StopTransfer();
    await Task.Delay(TimeSpan.FromMilliseconds(750.0));
    JObject stopped = await entry.GetStatusAsync(false);
    stopped[StringTable.Lookup(-1905605295)] = (JToken) true;
    stopped[StringTable.Lookup(-1905535710)] = (JToken) StringTable.Lookup(-1905605053);
    return McpEnvelope.Ok(stopped);
  }

  /// <summary>
  /// Strips leading slashes and converts separators to the platform's, e.g. "/a/b" becomes "a\b" on
  /// Windows. Null or empty input is returned unchanged.
  /// </summary>
  public static string NormalizeRelativePath(string path)
  {
    return string.IsNullOrEmpty(path) ? path : path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
  }

  /// <summary>
  /// Maps child names in the folder to their sizes, ignoring case, so a later duplicate name
  /// overwrites an earlier one. A null folder or account, or any failure while listing, gives null
  /// rather than an empty map, so callers can tell "unknown" apart from "empty".
  /// </summary>
  private static async Task<Dictionary<string, long>> GetChildSizesAsync(FileEntryBase folder)
  {
    if (folder == null)
      return (Dictionary<string, long>) null;
    try
    {
      AccountBase account = AccountsProvider.Instance.Get(folder.AccountId);
      if (account == null)
        return (Dictionary<string, long>) null;
      List<FileEntryBase> content = await ConnectionManagerProvider.GetConnectionManager(account).GetFolderContent(folder);
      Dictionary<string, long> sizes = new Dictionary<string, long>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
      foreach (FileEntryBase fileEntryBase in content)
      {
        if (fileEntryBase != null && fileEntryBase.Name != null)
          sizes[fileEntryBase.Name] = fileEntryBase.Size;
      }
      return sizes;
    }
    catch (Exception)
    {
      return (Dictionary<string, long>) null;
    }
  }

  private static TransferEntry CreateEntry(
    string destination,
    int kind,
    FileEntryBase folder,
    string[] names,
    List<FileEntryBase> sourceEntries)
  {
    lock (SyncRoot)
    {
      // The id is a looked-up prefix plus the counter, formatted with the invariant culture so its
      // digits do not depend on locale.
      string id = StringTable.Lookup(-1905599900) + Interlocked.Increment(ref nextId).ToString((IFormatProvider) CultureInfo.InvariantCulture);
      TransferEntry entry = new TransferEntry(id, destination, kind, folder, names, sourceEntries);
      Entries[id] = entry;
      return entry;
    }
  }

  /// <summary>
  /// Removes nothing until there are more than 50 entries. It then drops the oldest entries passing
  /// the cached filter, ordered by the cached time selector, until the count is back to 50. With 53
  /// entries, at most 3 are removed, and fewer if the filter passes fewer.
  /// </summary>
  private static void PruneTransfers()
  {
    if (Entries.Count <= 50)
      return;
    // The candidates are copied with ToList before removal, because removing from a dictionary
    // while enumerating its Values would throw.
    foreach (TransferEntry entry in Entries.Values.Where(DelegateCache.transferFilter ?? (DelegateCache.transferFilter = new Func<TransferEntry, bool>(DelegateCache.Instance.FilterTransfer))).OrderBy(DelegateCache.transferTimeSelector ?? (DelegateCache.transferTimeSelector = new Func<TransferEntry, DateTime>(DelegateCache.Instance.SelectTransferTime))).Take(Entries.Count - 50).ToList())
      Entries.Remove(entry.GetId());
  }

  [Serializable]
  private sealed partial class DelegateCache
  {
    public static readonly DelegateCache Instance = new DelegateCache();
    public static Func<FileEntryBase, string> entryPathSelector;
    public static Func<TransferEntry, DateTime> startTimeSelector;
    public static Func<DirectoryInfo, DateTime> directoryTimeSelector;
    public static Func<DirectoryInfo, bool> directoryFilter;
    public static Func<TransferEntry, bool> transferFilter;
    public static Func<TransferEntry, DateTime> transferTimeSelector;
  }

  private sealed partial class ListFilter
  {
    /// <summary>
    /// Set to the inverse of includeAll in GetTransferStatus.
    /// </summary>
    public bool activeOnly;
  }

  private sealed partial class TransferEntry
  {
    private readonly FileEntryBase folder;
    private readonly List<FileEntryBase> sourceEntries;
    private readonly DateTime createdUtc;
    private Transfer transfer;
    /// <summary>
    /// Null while the transfer is running. IsRunning, the final-status logic and the change report
    /// all depend on it holding a value.
    /// </summary>
    private TransferState? finalState;
    private string errorMessage;
    private JArray failedItems;
    /// <summary>
    /// Cached count taken from CaptureFailedItems; while zero, GetFailedCount asks the live
    /// transfer instead.
    /// </summary>
    private int failedCount;
    private string firstFailure;
    private bool stoppedForStall;
    /// <summary>
    /// Starts at -1, so the first byte reading, even 0, counts as progress in IsStalled.
    /// </summary>
    private long lastTransferredBytes;
    private DateTime lastProgressUtc;
    private JArray extraResults;
    /// <summary>
    /// Sizes stored by SetExistingSizes, compared with the folder's current sizes to sort matching
    /// entries into changed or unchanged.
    /// </summary>
    private Dictionary<string, long> existingSizes;
    private readonly string[] names;
    private readonly string id;
    private readonly string destination;
    private readonly int kind;

    public TransferEntry(string id, string destination, int kind, FileEntryBase folder, string[] names, List<FileEntryBase> sourceEntries)
    {
      // The progress clock starts at creation, so a transfer that never reports bytes still
      // measures stall time from here.
      this.lastTransferredBytes = -1L;
      this.lastProgressUtc = DateTime.UtcNow;
      this.id = id;
      this.destination = destination;
      this.kind = kind;
      this.folder = folder;
      this.names = names ?? new string[0];
      this.sourceEntries = sourceEntries ?? new List<FileEntryBase>();
      this.createdUtc = DateTime.UtcNow;
    }

    private FileEntryBase GetFolder()
    {
      return this.folder;
    }

    private List<FileEntryBase> GetSourceEntries()
    {
      return this.sourceEntries;
    }

    public JArray GetExtraResults()
    {
      return this.extraResults;
    }

    public void SetExtraResults(JArray results)
    {
      this.extraResults = results;
    }

    public Dictionary<string, long> GetExistingSizes()
    {
      return this.existingSizes;
    }

    public void SetExistingSizes(Dictionary<string, long> sizes)
    {
      this.existingSizes = sizes;
    }

    private string[] GetNames()
    {
      return this.names;
    }

    public string GetId()
    {
      return this.id;
    }

    public string GetDestination()
    {
      return this.destination;
    }

    public int GetKind()
    {
      return this.kind;
    }

    public DateTime GetCreatedUtc()
    {
      return this.createdUtc;
    }

    public bool IsRunning()
    {
      return !this.finalState.HasValue;
    }

    public void SetTransfer(Transfer value)
    {
      this.transfer = value;
    }

    public void SetState(TransferState state)
    {
      // Failed items are captured before finalState is set, so they are recorded as the transfer
      // finishes.
      this.CaptureFailedItems();
      this.finalState = new TransferState?(state);
    }

    public void SetError(Exception error)
    {
      this.CaptureFailedItems();
      this.finalState = new TransferState?(TransferState.Failed);
      // A null exception still yields a message, from a fixed lookup string.
      this.errorMessage = error == null ? StringTable.Lookup(-1905605799) : error.Message;
    }

    /// <summary>
    /// Does nothing before SetTransfer has supplied a transfer.
    /// </summary>
    public void StopTransfer()
    {
      Transfer current = this.transfer;
      if (current == null)
        return;
      current.Stop();
    }

    /// <summary>
    /// Builds the failed-item list once. If an earlier call has already set failedItems, it
    /// returns. If GetFailedItems returns null or throws, failedItems stays null and a later call
    /// tries again. firstFailure keeps only the first item's name and its detail, which is trimmed
    /// or replaced by a default when blank.
    /// </summary>
    private void CaptureFailedItems()
    {
      Transfer current = this.transfer;
      if (current == null || this.failedItems != null)
        return;
      try
      {
        IEnumerable<TransferFile> failed = current.GetFailedItems();
        if (failed == null)
          return;
        JArray jarray = new JArray();
        foreach (TransferFile transferFile in failed)
        {
          if (transferFile != null)
          {
            string str = string.IsNullOrWhiteSpace(transferFile.ErrorDetails) ? StringTable.Lookup(-1905605774) : transferFile.ErrorDetails.Trim();
            jarray.Add((JToken) new JObject()
            {
              [StringTable.Lookup(-1905547424)] = (JToken) transferFile.Name,
              [StringTable.Lookup(-1905554164)] = (JToken) transferFile.FullName,
              [StringTable.Lookup(-1905605852)] = (JToken) transferFile.IsDirectory,
              [StringTable.Lookup(-1905605835)] = (JToken) str
            });
            if (this.firstFailure == null)
              this.firstFailure = transferFile.Name + StringTable.Lookup(-1905563612) + str;
          }
        }
        this.failedItems = jarray;
        this.failedCount = this.failedItems.Count;
      }
      catch (Exception)
      {
      }
    }

    public TransferState? GetState()
    {
      return this.finalState;
    }

    public int GetFailedCount()
    {
      // Prefers the cached count, falling back to the transfer's FailedFilesCount, which reads 0
      // when no transfer exists or the read throws.
      return this.failedCount <= 0 ? this.ReadFailedFilesCount() : this.failedCount;
    }

    public string GetErrorMessage()
    {
      // The first failed item's text takes precedence over the general error message.
      return this.firstFailure ?? this.errorMessage;
    }

    private int ReadFailedFilesCount()
    {
      Transfer current = this.transfer;
      try
      {
        return current == null ? 0 : current.FailedFilesCount;
      }
      catch (Exception)
      {
        return 0;
      }
    }

    /// <summary>
    /// Native transfers, ones waiting for the user and ones paused, preparing or queued reset the
    /// clock and are never stalled. Otherwise any change in transferred bytes resets it, and a
    /// stall is only reported once the limit has passed since the last change. Read errors count as
    /// not stalled.
    /// </summary>
    public bool IsStalled(TimeSpan limit)
    {
      Transfer current = this.transfer;
      if (current == null)
        return false;
      try
      {
        if (current.IsFullyNative || current.IsWaitingForUser)
        {
          this.lastProgressUtc = DateTime.UtcNow;
          return false;
        }
        TransferState state = current.State;
        if (state == TransferState.Paused || state == TransferState.Preparing || state == TransferState.Queued)
        {
          this.lastProgressUtc = DateTime.UtcNow;
          return false;
        }
        long transferredBytes = current.TransferredBytes;
        if (transferredBytes != this.lastTransferredBytes)
        {
          this.lastTransferredBytes = transferredBytes;
          this.lastProgressUtc = DateTime.UtcNow;
          return false;
        }
        return DateTime.UtcNow - this.lastProgressUtc > limit;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public void StopWithReason(int seconds)
    {
      this.stoppedForStall = true;
      this.errorMessage = StringTable.Lookup(-1905599290) + seconds.ToString() + StringTable.Lookup(-1905599263);
      this.StopTransfer();
    }

    /// <summary>
    /// The folder change report is added only once a transfer has finished in a state other than
    /// Completed.
    /// </summary>
    public async Task<JObject> GetStatusAsync(bool includeFiles)
    {
      JObject status = this.BuildStatus(includeFiles);
      if (!this.IsRunning() && this.finalState.GetValueOrDefault() != TransferState.Completed)
        await this.AddChangedEntriesAsync(status);
      return status;
    }

    /// <summary>
    /// Lists the target folder and keeps the entries whose names match the requested names. An
    /// entry is unchanged when its stored size equals its current size; otherwise, or when no size
    /// was stored, it is changed. When no sizes were stored at all and something matched, an extra
    /// note is added. Errors leave the status without these fields.
    /// </summary>
    private async Task AddChangedEntriesAsync(JObject status)
    {
      if (this.GetFolder() == null || this.GetNames().Length == 0)
        return;
      try
      {
        AccountBase account = AccountsProvider.Instance.Get(this.GetFolder().AccountId);
        if (account == null)
          return;
        List<FileEntryBase> content = await ConnectionManagerProvider.GetConnectionManager(account).GetFolderContent(this.GetFolder());
        JArray changed = new JArray();
        JArray unchanged = new JArray();
        foreach (FileEntryBase fileEntryBase in content)
        {
          EntryHolder holder = new EntryHolder();
          holder.entry = fileEntryBase;
          if (this.GetNames().Any(new Func<string, bool>(holder.MatchesName)))
          {
            JObject info = new JObject()
            {
              [StringTable.Lookup(-1905541871)] = (JToken) AccountPath.ResolvePath(account, holder.entry, AccountPath.HasFullName(this.GetFolder())),
              [StringTable.Lookup(-1905543562)] = (JToken) holder.entry.Size
            };
            long previousSize;
            if (this.GetExistingSizes() != null && this.GetExistingSizes().TryGetValue(holder.entry.Name, out previousSize) && previousSize == holder.entry.Size)
              unchanged.Add((JToken) info);
            else
              changed.Add((JToken) info);
          }
        }
        status[StringTable.Lookup(-1905606238)] = (JToken) changed;
        if (changed.Count > 0)
          status[StringTable.Lookup(-1905606223)] = (JToken) StringTable.Lookup(-1905606336);
        if (unchanged.Count > 0)
        {
          status[StringTable.Lookup(-1905605927)] = (JToken) unchanged;
          if (changed.Count == 0)
            status[StringTable.Lookup(-1905606223)] = (JToken) StringTable.Lookup(-1905605909);
        }
        if (this.GetExistingSizes() == null && changed.Count > 0)
          status[StringTable.Lookup(-1905605670)] = (JToken) StringTable.Lookup(-1905605648);
      }
      catch (Exception)
      {
      }
    }

    private JObject BuildStatus(bool includeFiles)
    {
      Transfer current = this.transfer;
      int failed = this.GetFailedCount();
      // A running entry counts as not completed, because a null finalState gives the enum's
      // default value.
      bool completed = this.finalState.GetValueOrDefault() == TransferState.Completed;
      JObject status = new JObject()
      {
        [StringTable.Lookup(-1905551989)] = (JToken) this.GetId(),
        [StringTable.Lookup(-1905599298)] = (JToken) this.GetDestination(),
        [StringTable.Lookup(-1905546742)] = (JToken) this.GetKind(),
        [StringTable.Lookup(-1905599413)] = (JToken) this.GetCreatedUtc().ToString(StringTable.Lookup(-1905554180)),
        [StringTable.Lookup(-1905599397)] = (JToken) !this.IsRunning(),
        [StringTable.Lookup(-1905599384)] = (JToken) (completed && failed == 0),
        [StringTable.Lookup(-1905599368)] = (JToken) this.DescribeState()
      };
      if (!this.IsRunning() && this.failedItems != null && this.failedItems.Count > 0)
        status[StringTable.Lookup(-1905599484)] = (JToken) this.failedItems;
      if (this.stoppedForStall)
        status[StringTable.Lookup(-1905599467)] = (JToken) true;
      if (this.GetExtraResults() != null && this.GetExtraResults().Count > 0)
        status[StringTable.Lookup(-1905599453)] = (JToken) this.GetExtraResults();
      if (current != null)
      {
        // Byte, progress and failure fields appear only after a transfer object has been attached.
        status[StringTable.Lookup(-1905554902)] = (JToken) current.TotalSize;
        status[StringTable.Lookup(-1905599437)] = (JToken) failed;
        if (current.IsFullyNative)
        {
          status[StringTable.Lookup(-1905599035)] = (JToken) true;
          status[StringTable.Lookup(-1905535710)] = (JToken) StringTable.Lookup(-1905599024);
        }
        else
        {
          double progress = current.CurrentProgress;
          if (current.TotalSize > 0L && !double.IsNaN(progress) && !double.IsInfinity(progress))
            status[StringTable.Lookup(-1905599163)] = (JToken) Math.Round(Math.Max(0.0, Math.Min(100.0, progress)), 1);
          else
            status[StringTable.Lookup(-1905599163)] = (JToken) null;
          if (current.TransferredBytes >= 0L)
          {
            status[StringTable.Lookup(-1905599141)] = (JToken) current.TransferredBytes;
            status[StringTable.Lookup(-1905599120)] = (JToken) FileToolHandlers.FormatFileSize(current.TransferredBytes);
          }
          else
          {
            status[StringTable.Lookup(-1905599141)] = (JToken) null;
            status[StringTable.Lookup(-1905599120)] = (JToken) null;
          }
          // While running with no known total size, a looked-up note is added.
          if (current.TotalSize <= 0L && this.IsRunning())
            status[StringTable.Lookup(-1905599230)] = (JToken) StringTable.Lookup(-1905599213);
          status[StringTable.Lookup(-1905598731)] = (JToken) current.UploadedFilesCount;
        }
        if (current.TransferException != null)
          status[StringTable.Lookup(-1905542141)] = (JToken) current.TransferException.Message;
      }
      // A stored error message overwrites the transfer exception's message under the same key.
      if (this.errorMessage != null)
        status[StringTable.Lookup(-1905542141)] = (JToken) this.errorMessage;
      // Several later steps write the same note key, including AddResults when it finds renamed
      // entries, and the last write wins. The order runs: native note, renames, the includeFiles
      // note while running, the partial-failure note, and finally the waiting-for-user note.
      this.AddResults(status, current);
      if (includeFiles && this.IsRunning())
        status[StringTable.Lookup(-1905535710)] = (JToken) StringTable.Lookup(-1905598843);
      if (!this.IsRunning() && completed && failed > 0)
      {
        status[StringTable.Lookup(-1905598964)] = (JToken) true;
        // Completed but with failures: the note starts with the count, e.g. "3" followed by a
        // looked-up suffix.
        status[StringTable.Lookup(-1905535710)] = (JToken) (failed.ToString() + StringTable.Lookup(-1905598950));
      }
      if (current != null && current.IsWaitingForUser)
      {
        status[StringTable.Lookup(-1905600330)] = (JToken) true;
        status[StringTable.Lookup(-1905535710)] = (JToken) StringTable.Lookup(-1905600435);
      }
      return status;
    }

    /// <summary>
    /// Only finished transfers report result paths. These are resolved through the folder's account
    /// when that account exists, and otherwise are each result's FullName. A failure in GetResults
    /// drops only this part.
    /// </summary>
    private void AddResults(JObject status, Transfer current)
    {
      if (current == null || this.IsRunning())
        return;
      List<FileEntryBase> results;
      try
      {
        results = current.GetResults();
      }
      catch (Exception)
      {
        return;
      }
      if (results == null || results.Count == 0)
        return;
      AccountBase account = this.GetFolder() == null ? (AccountBase) null : AccountsProvider.Instance.Get(this.GetFolder().AccountId);
      JArray paths = new JArray();
      foreach (FileEntryBase result in results)
      {
        if (result != null)
          paths.Add((JToken) (account == null ? result.FullName : AccountPath.ResolvePath(account, result, AccountPath.HasFullName(this.GetFolder()))));
      }
      if (paths.Count > 0)
        status[StringTable.Lookup(-1905600182)] = (JToken) paths;
      this.AddRenamedEntries(status, current, account);
    }

    private void AddRenamedEntries(JObject status, Transfer current, AccountBase account)
    {
      // Renames are matched by position, so the source entries and requested names must have the
      // same count, or nothing is reported.
      if (this.GetSourceEntries().Count == 0 || this.GetNames().Length != this.GetSourceEntries().Count)
        return;
      JArray renamed = new JArray();
      for (int index = 0; index < this.GetSourceEntries().Count; index++)
      {
        FileEntryBase source = this.GetSourceEntries()[index];
        string requestedName = this.GetNames()[index];
        if (source != null && !string.IsNullOrEmpty(requestedName))
        {
          FileEntryBase result;
          try
          {
            result = current.GetResult(source);
          }
          catch (Exception)
          {
            continue;
          }
          // The comparison is ordinal, so a change in case alone counts as a rename.
          if (result != null && result.Name != null && !string.Equals(requestedName, result.Name, StringComparison.Ordinal))
            renamed.Add((JToken) new JObject()
            {
              [StringTable.Lookup(-1905600168)] = (JToken) requestedName,
              [StringTable.Lookup(-1905600156)] = (JToken) result.Name,
              [StringTable.Lookup(-1905541871)] = (JToken) (account == null ? result.FullName : AccountPath.ResolvePath(account, result, AccountPath.HasFullName(this.GetFolder())))
            });
        }
      }
      if (renamed.Count == 0)
        return;
      status[StringTable.Lookup(-1905554050)] = (JToken) renamed;
      status[StringTable.Lookup(-1905535710)] = (JToken) StringTable.Lookup(-1905600144);
    }

    private string DescribeState()
    {
      // Prefers the recorded final state, then the live transfer state, and otherwise a looked-up
      // default.
      if (this.finalState.HasValue)
        return this.finalState.ToString();
      Transfer current = this.transfer;
      if (current != null)
        return current.State.ToString();
      return StringTable.Lookup(-1905599913);
    }

    internal sealed partial class EntryHolder
    {
      public FileEntryBase entry;
    }
  }
}
