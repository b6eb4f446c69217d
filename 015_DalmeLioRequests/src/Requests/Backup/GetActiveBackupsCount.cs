using MediatR;

namespace DalmeLio.Requests.Requests.Backup
{
    /// <summary>
    /// Asks how many backups are running right now.
    /// </summary>
    public class GetActiveBackupsCount : IRequest<int>
    {
    }
}
