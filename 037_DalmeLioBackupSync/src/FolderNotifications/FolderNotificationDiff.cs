/*
 * Compares two listings of a watched folder by entry name and reports created, modified and
 * deleted entries. Only event types that are set in the watched flags are kept. BuildSummary then
 * turns such a list into a short count line. The helpers IsModified and LastModificationsMatch
 * decide what counts as a change, and AddChange applies the event filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DalmeLio.Core.Misc;
using DalmeLio.Models.FolderNotification;


namespace DalmeLio.BackupSync.FolderNotifications
{
	/// <summary>
	/// Diffs two point-in-time listings of a watched folder into a list of
	/// <see cref="FolderNotificationChange"/> records.
	/// </summary>
	public static class FolderNotificationDiff
	{
		public static List<FolderNotificationChange> DetectChanges(
				List<FolderEntrySnapshot> previous,
				List<FolderEntrySnapshot> current,
				FolderNotificationEventType watchedEvents)
		{
			// A null listing is treated as empty, so with no previous listing every current entry
			// is reported as created.
			if (previous is null)
			{
				previous = new List<FolderEntrySnapshot>();
			}

			if (current is null)
			{
				current = new List<FolderEntrySnapshot>();
			}

			List<FolderNotificationChange> changes = new List<FolderNotificationChange>();

			// Names are matched ordinally, so case differences count as different entries, and for
			// a repeated name only the first snapshot is kept.
			Dictionary<string, FolderEntrySnapshot> previousByName = previous
					.GroupBy(c => c.Name, StringComparer.Ordinal)
					.ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

			Dictionary<string, FolderEntrySnapshot> currentByName = current
					.GroupBy(c => c.Name, StringComparer.Ordinal)
					.ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

			foreach (FolderEntrySnapshot entry in current)
			{
				if (!previousByName.TryGetValue(entry.Name, out FolderEntrySnapshot old))
				{
					AddChange(changes, watchedEvents, FolderNotificationEventType.Create, entry);
					continue;
				}

				// Directories are never reported as modified, and neither is an entry that changed
				// between file and directory under the same name.
				if (entry.IsDirectory || old.IsDirectory)
				{
					continue;
				}

				if (IsModified(old, entry))
				{
					// For example, a file that grows from 1 KB to 3 KB gets a detail of the two
					// formatted sizes joined by an arrow, while an equal size with a new timestamp
					// gets the fixed text.
					string detail = old.Size != entry.Size
						? $"{CommonHelper.FormatSize(old.Size)} → {CommonHelper.FormatSize(entry.Size)}"
						: "modification time changed";
					AddChange(changes, watchedEvents, FolderNotificationEventType.Modify, entry, detail);
				}
			}

			// Deletions are the previous entries whose names are missing from the current listing,
			// and they follow all creates and modifications in the result.
			foreach (FolderEntrySnapshot entry in previous.Where(entry => !currentByName.ContainsKey(entry.Name)))
			{
				AddChange(changes, watchedEvents, FolderNotificationEventType.Delete, entry);
			}

			return changes;
		}

		public static string BuildSummary(List<FolderNotificationChange> changes)
		{
			if (changes is null || !changes.Any())
			{
				return "No changes detected.";
			}

			int created = changes.Count(c => c.EventType == FolderNotificationEventType.Create);
			int deleted = changes.Count(c => c.EventType == FolderNotificationEventType.Delete);
			int modified = changes.Count(c => c.EventType == FolderNotificationEventType.Modify);

			List<string> parts = new List<string>();

			if (created > 0)
			{
				parts.Add($"{created} added");
			}

			if (deleted > 0)
			{
				parts.Add($"{deleted} removed");
			}

			if (modified > 0)
			{
				parts.Add($"{modified} modified");
			}

			// Counts can all be zero even with a non-empty list, for example when every change has
			// some other event type.
			if (!parts.Any())
			{
				return "No changes detected.";
			}

			return string.Join(", ", parts);
		}

		private static bool IsModified(FolderEntrySnapshot before, FolderEntrySnapshot after)
		{
			if (before.Size != after.Size)
			{
				return true;
			}

			return !LastModificationsMatch(before.LastModification, after.LastModification);
		}

		/// <summary>
		/// When both values are missing they match. When only one is missing they don't, and the
		/// file is reported as modified.
		/// </summary>
		private static bool LastModificationsMatch(DateTime? a, DateTime? b)
		{
			if (!a.HasValue || !b.HasValue)
			{
				return a == b;
			}

			// Tolerate small differences in how the server formats the timestamp.
			return Math.Abs((a.Value.ToUniversalTime() - b.Value.ToUniversalTime()).TotalSeconds) <= 2;
		}

		private static void AddChange(
				List<FolderNotificationChange> changes,
				FolderNotificationEventType watched,
				FolderNotificationEventType type,
				FolderEntrySnapshot entry,
				string detail = null)
		{
			// Bitwise test, so a watched value of Create|Delete lets creates and deletes through
			// but drops modifications.
			if ((watched & type) == FolderNotificationEventType.None)
			{
				return;
			}

			changes.Add(new FolderNotificationChange
			{
				EventType = type,
				EntryName = entry.Name,
				IsDirectory = entry.IsDirectory,
				Detail = detail,
			});
		}
	}
}
