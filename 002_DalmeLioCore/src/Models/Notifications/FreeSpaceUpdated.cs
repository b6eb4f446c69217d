/*
 * MediatR notification pairing an account id with its latest storage quota.
 */
using MediatR;

namespace DalmeLio.Core.Models.Notifications
{
    public class FreeSpaceUpdated: INotification
    {
        public int AccountId { get; set; }

        public StorageQuota Quota { get; set; }
    }
}
