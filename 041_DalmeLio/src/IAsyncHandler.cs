/*
 * Declares asynchronous handling of one toast notification.
 */
using System.Threading.Tasks;

internal interface IAsyncHandler
{
	Task HandleAsync(ToastNotification notification);
}
