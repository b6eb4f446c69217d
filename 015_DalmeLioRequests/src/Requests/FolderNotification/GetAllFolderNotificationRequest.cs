/*
 * Parameterless MediatR request whose handler returns every folder notification item as a list.
 */
using System.Collections.Generic;
using MediatR;
using DalmeLio.Models.FolderNotification;

namespace DalmeLio.Requests.Requests.FolderNotification
{
    public class GetAllFolderNotificationRequest : IRequest<List<FolderNotificationItem>>
    {

    }
}
