/*
 * Small selectors and tests over transfer entries. Both time selectors read the creation time in
 * UTC, and only entries that are no longer running can be pruned. The list filter passes every
 * entry unless it is limited to running ones, and names match ignoring case.
 */
using System;
using System.Linq;

internal static partial class TransferRegistry
{
  private sealed partial class DelegateCache
  {
    public DateTime SelectStartTime(TransferEntry entry) => entry.GetCreatedUtc();

    /// <summary>
    /// Only finished transfers are pruned.
    /// </summary>
    public bool FilterTransfer(TransferEntry entry) => !entry.IsRunning();

    public DateTime SelectTransferTime(TransferEntry entry) => entry.GetCreatedUtc();
  }

  private sealed partial class ListFilter
  {
    public bool Matches(TransferEntry entry) => !activeOnly || entry.IsRunning();
  }

  private sealed partial class TransferEntry
  {
    internal sealed partial class EntryHolder
    {
      public bool MatchesName(string name) => entry != null && string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase);
    }
  }
}
