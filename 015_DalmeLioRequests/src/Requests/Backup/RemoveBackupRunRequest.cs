/*
 * MediatR request with no result that removes a single run, passing both the owning backup item
 * and that run.
 */
using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Requests.Backup
{
    public class RemoveBackupRunRequest : IRequest
    {
        public BackupItem Model { get; set; }

        public BackupRun Run { get; set; }
    }
}
