using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Transfers;
using Serilog;

namespace DalmeLio.Transfers.Services.Implementation
{
	/// <summary>
	/// Runs transfers without a user interface: conflicts get the default answers, and the task
	/// completes with the final state. The GUI service derives from it and shows a dialog instead.
	/// </summary>
	public partial class TransferService
	{
		/// <summary>
		/// Copies (or moves) <paramref name="items"/> into <paramref name="destinationFolder"/>.
		/// </summary>
		public virtual Task<TransferState> StartNew(List<FileEntryBase> items, FileEntryBase destinationFolder, bool isMove = false)
		{
			var transfer = new Transfer(items, destinationFolder, isMove ? TransferType.Move : TransferType.Copy);
			return Run(transfer);
		}

		/// <summary>
		/// Uploads the local files and folders at <paramref name="paths"/>, found through the local
		/// account, into <paramref name="destinationFolder"/>.
		/// </summary>
		public virtual Task<TransferState> UploadFromLocalPc(IEnumerable<string> paths, FileEntryBase destinationFolder)
		{
			var connectionManager = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
			var files = new List<FileEntryBase>();
			foreach (var path in paths)
			{
				var converted = CommonHelper.ConvertWindowsPathToUnixPath(path);
				var entry = connectionManager.GetItemByPath(converted, System.IO.Directory.Exists(path));
				if (entry != null)
					files.Add(entry);
			}
			return StartNew(files, destinationFolder);
		}

		/// <summary>
		/// The caller may adjust the transfer before it starts (encryption, compression, ...);
		/// without such a callback the call goes to the overridable StartNew.
		/// </summary>
		Task<TransferState> ITransferService.StartNew(List<FileEntryBase> items, FileEntryBase destinationFolder, bool isMove,
			object target, bool forceWindowed, Action<Transfer> initCallback)
		{
			if (initCallback == null)
				return StartNew(items, destinationFolder, isMove);

			var transfer = new Transfer(items, destinationFolder, isMove ? TransferType.Move : TransferType.Copy);
			initCallback(transfer);
			return Run(transfer);
		}

		/// <summary>
		/// Runs the transfer to its end and returns its final state; a transfer that failed as a
		/// whole gives Failed rather than an exception.
		/// </summary>
		protected virtual async Task<TransferState> Run(Transfer transfer)
		{
			try
			{
				if (transfer.IsFullyNative)
					await transfer.StartNatively();
				else
					await transfer.Start();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Transfer failed");
			}
			return transfer.State;
		}
	}
}
