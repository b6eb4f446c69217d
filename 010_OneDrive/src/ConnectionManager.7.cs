/*
 * Produces one root folder entry for the current account, with a fixed ID and a name looked up
 * through Loc by key.
 */
using System;
using System.Collections.Generic;

using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;

namespace OneDrive
{
	public class ConnectionManager : ConnectionManagerBase
	{
		private const string RootEntryId = "<root-entry-id>";
		private const string RootEntryNameKey = "<root-entry-name-key>";

		private IEnumerable<FileEntryBase> GetRootEntries()
		{
			// Being an iterator, this builds the entry only when a caller enumerates the sequence.
			yield return new FileEntry(Account.ID)
			{
				ID = RootEntryId,
				Name = Loc.Get(RootEntryNameKey),
				Type = StorageEntryType.Root,
				IsDirectory = true
			};
		}
	}
}
