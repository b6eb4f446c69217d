using System.Threading.Tasks;

/// <summary>
/// Shows a notification as a toast.
/// </summary>
internal interface IPopupNotificationService
{
	Task ShowAsync(Notification notification);
}
