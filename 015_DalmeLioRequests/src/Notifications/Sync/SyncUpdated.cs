using MediatR;
using DalmeLio.Models.Sync;

namespace DalmeLio.Requests.Notifications.Sync
{
    /// <summary>
    /// Pushed after a sync pairing was saved with changes.
    /// </summary>
    public class SyncUpdated : INotification
    {
        public SyncItem Item { get; set; }
    }
}
