using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.BackupSync.Backup.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Notifications.Account;
using DalmeLio.Requests.Notifications.Backup;
using DalmeLio.Requests.Notifications.Misc;
using MediatR;
using Serilog;

namespace DalmeLio.BackupSync.Backup.Handlers
{
	/// <summary>
	/// Backup reactions to application events. Kept from renaming so MediatR can still find it by
	/// reflection.
	/// </summary>
	[Obfuscation(Exclude = true, Feature = "renaming")]
	public class BackupNotificationHandlers : BaseRequestHandler,
		INotificationHandler<StorageRemoved>,
		INotificationHandler<BackupEnded>,
		INotificationHandler<FullUiInitialized>
	{
		private readonly IBackupService _backupService;

		public BackupNotificationHandlers(ILogger logger, IBackupService backupService) : base(logger)
		{
			_backupService = backupService;
		}

		/// <summary>
		/// Drops the backups that read from or write to the removed storage account.
		/// </summary>
		public Task Handle(StorageRemoved notification, CancellationToken cancellationToken)
		{
			return _backupService.EnsureDeleted(notification.Account.ID);
		}

		/// <summary>
		/// The backup service starts once the full UI is ready, so the missed-runs question it may
		/// raise has a window to show in (as the folder notification and scheduled transfer
		/// services do).
		/// </summary>
		public Task Handle(FullUiInitialized notification, CancellationToken cancellationToken)
		{
			return _backupService.Init();
		}

		/// <summary>
		/// Sent by BackupJob when a run ends: notifications, then retention cleaning.
		/// </summary>
		public Task Handle(BackupEnded notification, CancellationToken cancellationToken)
		{
			return _backupService.OnBackupEnded(notification.Backup, notification.BackupRun);
		}
	}
}
