using MediatR;
using DalmeLio.Models.Sync;

namespace DalmeLio.Requests.Notifications.Sync
{
    /// <summary>
    /// Pushed after a new sync pairing was stored.
    /// </summary>
    public class SyncAdded : INotification
    {
        public SyncItem Item { get; set; }
    }
}
