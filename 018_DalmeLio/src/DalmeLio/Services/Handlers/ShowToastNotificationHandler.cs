/*
 * Handles ShowToastNotificationCommand by translating its NotificationType into the
 * Notifications.Wpf enum. It then builds a Notification from the command's title, message, NoHide
 * flag and sound name, and awaits its display by the popup service resolved from the container.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Models.Notifications;
using DalmeLio.Requests.Requests.Notifications;
using MediatR;
using NeatView.Misc;

namespace DalmeLio.Services.Handlers
{
	public class ShowToastNotificationHandler : IRequestHandler<ShowToastNotificationCommand>
	{
		readonly ISettingsService _settingsService;

		public ShowToastNotificationHandler(ISettingsService settingsService) {
			_settingsService = settingsService;
		}

		public async Task<Unit> Handle(ShowToastNotificationCommand request, CancellationToken cancellationToken) {
			// Maps each of the four app types to its WPF counterpart; any other value, such as an
			// integer cast outside the enum, falls back to Information.
			var type = request.Type switch {
				NotificationType.Info => Notifications.Wpf.NotificationType.Information,
				NotificationType.Success => Notifications.Wpf.NotificationType.Success,
				NotificationType.Warning => Notifications.Wpf.NotificationType.Warning,
				NotificationType.Error => Notifications.Wpf.NotificationType.Error,
				_ => Notifications.Wpf.NotificationType.Information
			};
			// Resolved from the container per call rather than injected; the toast is delivered
			// through IPopupNotificationService.
			await ContainerService.GetContainer().Resolve<IPopupNotificationService>()
				.ShowAsync(Notification.Create(request.Title, request.Message, type, null, request.NoHide, request.SoundName, true));
			return Unit.Value;
		}
	}
}
