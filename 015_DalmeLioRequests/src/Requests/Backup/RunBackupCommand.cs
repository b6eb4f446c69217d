using MediatR;

namespace DalmeLio.Requests.Requests.Backup
{
    /// <summary>
    /// Starts a run of the backup with this id now.
    /// </summary>
    public class RunBackupCommand : IRequest
    {
        public string Id { get; set; }
    }
}
