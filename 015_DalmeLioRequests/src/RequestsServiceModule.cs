/*
 * Registers the request services with the Autofac container, each against its interface as a
 * single instance. Every resolve of one of these interfaces then yields the same object for the
 * container's lifetime. Because each service is created once, it keeps the mediator it was
 * constructed with for as long as the container lives.
 */
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;

namespace DalmeLio.Requests
{
    using Autofac;
    using DalmeLio.Models.Activity;
    using DalmeLio.Requests.Services;
    using DalmeLio.Requests.Services.Implementation;

    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    public class RequestsServiceModule : IServicesRegistration
    {
        /// <summary>
        /// Called with the container builder before the container is built; the nine registrations
        /// below are the only ones this module adds.
        /// </summary>
        public void Register(ContainerBuilder builder)
        {
            builder.RegisterType<BackupRequestsService>().As<IBackupRequestsService>().SingleInstance();
            builder.RegisterType<ScheduledTransferRequestsService>().As<IScheduledTransferRequestsService>().SingleInstance();
            builder.RegisterType<SyncRequestsService>().As<ISyncRequestsService>().SingleInstance();
            builder.RegisterType<ActivityRequestsService>().As<IActivityRequestsService>().SingleInstance();
            // Registered under IFavoritesService, so callers resolve it by that interface name
            // rather than one matching the class name.
            builder.RegisterType<FavoritesRequestsService>().As<IFavoritesService>().SingleInstance();
            builder.RegisterType<FolderNotificationRequestsService>().As<IFolderNotificationRequestsService>().SingleInstance();
            builder.RegisterType<RecentFilesRequestsService>().As<IRecentFilesRequestsService>().SingleInstance();
            builder.RegisterType<NotesRequestsService>().As<INotesRequestsService>().SingleInstance();
            builder.RegisterType<NotificationRequestService>().As<INotificationRequestService>().SingleInstance();
        }
    }
}
