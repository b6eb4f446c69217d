/*
 * Member-less MediatR notification whose publication alone is the signal.
 */
using MediatR;

namespace DalmeLio.Core.Models.Notifications
{
    public class OpenAddNewStorageDialog: INotification
    {
    }
}
