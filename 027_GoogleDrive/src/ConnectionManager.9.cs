/*
 * Supplies the two fixed top-level directory entries of this connection, named through
 * localization and tied to the current account.
 */
using DalmeLio.Core.Localization;
using System.Collections.Generic;
using System;
using DalmeLio.Core.Base;
using DalmeLio.Browser.Models;
using DalmeLio.Core.Models;
using DalmeLio.Connection;
using DalmeLio.Core.Helpers;
using DalmeLio.Core.Http;
using DalmeLio.Transfers.Models.Transfer;
using System.IO;
using DalmeLio.Dialogs.Authorization;
using DalmeLio.Core.Utils;

namespace GoogleDrive
{
	public class ConnectionManager : ConnectionManagerBase
	{

		/// <summary>
		/// Each enumeration creates new entries, always in the same order: "mydrive" first, then
		/// "shareddrives", both carrying Account.ID.
		/// </summary>
		private IEnumerable<FileEntryBase> BuildRoot()
		{
			yield return new FileEntry(Account.ID) { ID = "mydrive", Name = Loc.Get("MyDrive"), Type = StorageEntryType.Directory, IsDirectory = true };
			yield return new FileEntry(Account.ID) { ID = "shareddrives", Name = Loc.Get("SharedDrives"), Type = StorageEntryType.Directory, IsDirectory = true };
		}
	}
}
