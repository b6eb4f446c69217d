/*
 * Resolves the folder containing a transfer item: a local downloads placeholder, or the parent
 * path looked up through the item's account connection.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace DalmeLio.Transfers.Services.Implementation
{
	public partial class TransferService : ITransferService
	{
		protected static FileEntryBase GetSourceFolder(FileEntryBase item)
		{
			// Marker paths skip the account lookup; the placeholder carries only this name.
			if (item.FullName.StartsWith("%DOWNLOADS%"))
			{
				DummyFileEntry localFolder = new DummyFileEntry();
				localFolder.Name = "%DOWNLOADS%";
				return localFolder;
			}

			var account = AccountsProvider.Instance.Get(item.AccountId);

			string parent = CommonHelper.GetParent(item.FullName);
			var sourceFolder = ConnectionManagerProvider.GetConnectionManager(account).GetItemByPath(parent, true);

			return sourceFolder;
		}
	}
}
