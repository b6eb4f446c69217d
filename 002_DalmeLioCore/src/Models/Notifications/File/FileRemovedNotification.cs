/*
 * MediatR notification carrying the removed file, which is assigned after construction through the
 * settable File property.
 */
using MediatR;

namespace DalmeLio.Core.Models.Notifications.File
{
    public class FileRemovedNotification : INotification
    {
        private FileEntryBase file;

        public FileRemovedNotification()
        {
        }

        public FileEntryBase File
        {
            get => file;
            set => file = value;
        }
    }
}
