using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Requests.Backup
{
    /// <summary>
    /// Stores a new backup; the reply is its new id. RunImmediately starts a first run right after.
    /// </summary>
    public class AddNewBackupRequest : IRequest<string>
    {
        public BackupItem Model { get; set; }

        public bool RunImmediately { get; set; }
    }
}
