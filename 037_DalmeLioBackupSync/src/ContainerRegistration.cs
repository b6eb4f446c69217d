/*
 * Registers the backup, folder-notification, sync and scheduled-transfer services with an Autofac
 * container builder. Each interface maps to one implementation, and because Autofac's default
 * lifetime applies, each resolution creates a new instance. The other services in these files
 * depend only on the interfaces.
 */
using System.Reflection;

using Autofac;

using DalmeLio.BackupSync.Backup.Services;
using DalmeLio.BackupSync.Backup.Services.Implementation;
using DalmeLio.BackupSync.FolderNotifications.Services;
using DalmeLio.BackupSync.FolderNotifications.Services.Implementation;
using DalmeLio.BackupSync.ScheduledTransfer.Services;
using DalmeLio.BackupSync.ScheduledTransfer.Services.Implementation;
using DalmeLio.BackupSync.Sync.Services;
using DalmeLio.BackupSync.Sync.Services.Implementation;
using DalmeLio.Core.Services;


namespace DalmeLio.BackupSync
{
	[Obfuscation(Exclude = true, Feature = "renaming")]
	public class ContainerRegistration : IServicesRegistration
	{
		public void Register(ContainerBuilder builder)
		{
			builder.RegisterType<BackupService>().As<IBackupService>();
			builder.RegisterType<FolderNotificationService>().As<IFolderNotificationService>();
			builder.RegisterType<SyncService>().As<ISyncService>();
			builder.RegisterType<ScheduledTransferService>().As<IScheduledTransferService>();
		}
	}
}
