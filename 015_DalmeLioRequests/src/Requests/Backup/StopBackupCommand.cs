using MediatR;

namespace DalmeLio.Requests.Requests.Backup
{
    /// <summary>
    /// Asks the running backup with this id to stop.
    /// </summary>
    public class StopBackupCommand : IRequest
    {
        public string Id { get; set; }
    }
}
