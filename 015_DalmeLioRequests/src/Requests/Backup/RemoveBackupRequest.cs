/*
 * MediatR request with no result that names the backup to remove by its id.
 */
using MediatR;

namespace DalmeLio.Requests.Requests.Backup
{
    public class RemoveBackupRequest : IRequest
    {
        public string Id { get; set; }
    }
}
