using MediatR;

namespace DalmeLio.Requests.Notifications.Sync
{
    /// <summary>
    /// Pushed after the sync pairing with this id was deleted.
    /// </summary>
    public class SyncRemoved : INotification
    {
        public string Id { get; set; }
    }
}
