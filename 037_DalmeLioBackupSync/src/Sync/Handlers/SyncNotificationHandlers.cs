/*
 * Handles the MediatR StorageRemoved notification by removing every sync that uses the removed
 * account.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using DalmeLio.BackupSync.Sync.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Notifications.Account;

using MediatR;

using Serilog;


namespace DalmeLio.BackupSync.Sync.Handlers
{
	[Obfuscation(Exclude = true, Feature = "renaming")]
	public class SyncNotificationHandlers : BaseRequestHandler, INotificationHandler<StorageRemoved>
	{
		private readonly ISyncService _syncService;

		public SyncNotificationHandlers(ILogger logger, ISyncService syncService) : base(logger)
		{
			_syncService = syncService;
		}

		/// <summary>
		/// The account's ID is passed to EnsureDeleted, which removes the matching syncs one at a
		/// time.
		/// </summary>
		public Task Handle(StorageRemoved notification, CancellationToken cancellationToken)
		{
			return _syncService.EnsureDeleted(notification.Account.ID);
		}
	}
}
