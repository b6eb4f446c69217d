/*
 * Handles the MediatR command that shows a toast. It maps the app's notification severity onto the
 * WPF toast type and hands a built toast to an async handler resolved from the global container.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using DalmeLio.Core.Base;
using DalmeLio.Core.Extensions;
using DalmeLio.Requests.Requests.Notifications;
using NeatView.TaskbarItems;

namespace DalmeLio.Services.Handlers
{
    public class ShowToastNotificationHandler : IRequestHandler<ShowToastNotificationCommand>
    {
        private readonly ISettingsService _settingsService;

        public ShowToastNotificationHandler(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public async Task<Unit> Handle(ShowToastNotificationCommand request, CancellationToken cancellationToken)
        {
            // Warning, Success and Error map one-to-one. Every other value, Info included, falls
            // back to Information.
            var type = request.Type switch
            {
                Models.Notifications.NotificationType.Warning => Notifications.Wpf.NotificationType.Warning,
                Models.Notifications.NotificationType.Success => Notifications.Wpf.NotificationType.Success,
                Models.Notifications.NotificationType.Error => Notifications.Wpf.NotificationType.Error,

                _ => Notifications.Wpf.NotificationType.Information
            };
            

            // Resolves the handler from the container on each call instead of taking it through
            // the constructor.
            await ContainerService.GetContainer().Resolve<IAsyncHandler>()
                .HandleAsync(ToastNotification.Create(request.Title, request.Message, type, null, request.NoHide, request.SoundName, true));

            // Unit.Value is MediatR's result for commands that return nothing.
            return Unit.Value;
        }
    }
}
