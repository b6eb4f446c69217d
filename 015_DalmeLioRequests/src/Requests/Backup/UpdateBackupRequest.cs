using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Requests.Backup
{
    /// <summary>
    /// Saves a changed backup. OldModel, when given, is the state before the change, used to decide
    /// whether the schedule has to be rebuilt.
    /// </summary>
    public class UpdateBackupRequest : IRequest
    {
        public BackupItem Model { get; set; }

        public BackupItem OldModel { get; set; }
    }
}
