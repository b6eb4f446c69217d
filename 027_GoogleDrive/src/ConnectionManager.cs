/*
 * Google Drive connection manager that passes the account to its base and returns null instead of
 * a list of special folders.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using System.Collections.Generic;

namespace GoogleDrive
{
	public partial class ConnectionManager : ConnectionManagerBase
	{
		public ConnectionManager(Account account)
			: base(account)
		{ }

		public override IEnumerable<FileEntryBase> GetSpecialFolders()
		{
			return null;
		}
	}
}
