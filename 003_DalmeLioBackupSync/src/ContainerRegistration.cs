/*
 * Registers four view model service types with the Autofac container builder, each exposed under
 * its own concrete type, so a host that runs this IServicesRegistration can resolve them by class.
 */
using Autofac;
using System.Reflection;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.FolderNotifications;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer;
using DalmeLio.BackupSync.ViewModels.Sync;
using DalmeLio.Core.Services;

namespace DalmeLio.BackupSync
{
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class ContainerRegistration : IServicesRegistration
    {
        public void Register(ContainerBuilder builder)
        {
            // No lifetime is set, so Autofac's default applies and each resolve of one of these
            // types builds a new instance.
            builder.RegisterType<BackupViewModelService>().As<BackupViewModelService>();
            builder.RegisterType<ScheduledTransferViewModelService>().As<ScheduledTransferViewModelService>();
            builder.RegisterType<FolderNotificationViewModelService>().As<FolderNotificationViewModelService>();
            builder.RegisterType<ViewModelService>().As<ViewModelService>();
        }
    }
}
