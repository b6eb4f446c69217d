/*
 * Parameterless MediatR request whose handler returns every backup item as a list.
 */
using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.Backup;

namespace DalmeLio.Requests.Requests.Backup
{
    public class GetAllBackupsRequest : IRequest<List<BackupItem>>
    {

    }
}
