/*
 * Registers the application's services, view models and logging with Autofac, with most of them as
 * single shared instances. Register calls ConfigureLogging before it registers Log.Logger, because
 * that step assigns the global Serilog logger that Log.Logger returns. The same LogViewerSink
 * object is both written to by Serilog and registered in the container, so whatever resolves it
 * sees the events being logged.
 */
using DalmeLio.Services.Licensing;
using System.IO;

using Autofac;
using DalmeLio.Services;
using Microsoft.Extensions.Logging;
using Serilog;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Dialogs.Extras.ViewModels.LogViewer;
using DalmeLio.Dialogs.ViewModels.RecentFiles;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.GUI.Services.Implementation;
using DalmeLio.Transfers.GUI.ViewModels;

namespace DalmeLio
{
    public class ContainerRegistration : IServicesRegistration
    {
        public ContainerRegistration()
        {
        }

        public void Register(ContainerBuilder builder)
        {
            // AppInfoProvider, SettingsProvider and DatabaseProvider supply existing static
            // instances, so the container hands out those objects and does not construct its own.
            builder.RegisterInstance(AppInfoProvider.Instance).As<IAppInfoService>().SingleInstance();
            builder.RegisterType<UpdateService>().As<IUpdateService>().SingleInstance();
            builder.RegisterType<PopupTransferService>().AsSelf().SingleInstance();
            builder.RegisterType<InMemoryCacheService>().As<ICacheService>().SingleInstance();
            builder.RegisterType<WindowedTransferService>().AsSelf().SingleInstance();
            // TransferDispatcher (041) is the transfer service: it keeps the count of running transfers that the main window's
            // close warning reads (TransferDispatcher.HasActiveTransfers); TransferService is the same class under another name
            builder.RegisterType<TransferDispatcher>().As<ITransferService>().SingleInstance();
            builder.RegisterType<CloudBrowserViewModelService>().As<Browser.Services.IBrowserViewModelService>();
            builder.RegisterType<RecentFilesViewModelService>().AsSelf();
            builder.RegisterType<TransfersPopupViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<LicensingService>().As<ILicensingService>().SingleInstance();
            builder.RegisterType<PopupNotificationHandler>().As<IPopupNotificationService>();
            builder.RegisterInstance(SettingsProvider.Instance).As<ISettingsService>();
            builder.RegisterInstance(DatabaseProvider.Service).As<IStorageService>().SingleInstance();

            var logViewerSink = new LogViewerSink();
            ConfigureLogging(logViewerSink);

            builder.RegisterInstance(logViewerSink).SingleInstance();
            builder.RegisterInstance(Log.Logger).As<Serilog.ILogger>();
            // With no logger passed, AddSerilog uses the static Log.Logger; dispose: true makes
            // disposing the factory also close and flush that logger.
            var loggerFactory = LoggerFactory.Create(loggingBuilder => loggingBuilder.AddSerilog(dispose: true));
            builder.RegisterInstance(loggerFactory).As<ILoggerFactory>().SingleInstance();
            // Each closed Logger<T> is created once and gets the ILoggerFactory registered just
            // above.
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>)).SingleInstance();
        }

        private void ConfigureLogging(LogViewerSink logViewerSink)
        {
            var logsDir = Path.Combine(AppInfoProvider.Instance.DataDir, "logs");
            var filePathFormat = Path.Combine(logsDir, "DalmeLio-{Date}.log");
            const string outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} {Level:u3} [{SourceContext}] {Message:lj} {Exception}{NewLine}";
            // Files roll daily and are capped at 1024 * 1024 * 1024 bytes (1 GiB) each, keeping 5
            // files. Events from Microsoft.Extensions.Http below Warning are dropped, and
            // ExceptionEnricher is applied to every event.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(filePathFormat,
                    outputTemplate: outputTemplate,
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 5)
                .WriteTo.Sink(logViewerSink)
                .MinimumLevel.Override("Microsoft.Extensions.Http", Serilog.Events.LogEventLevel.Warning)
                .Enrich.With<DalmeLio.Core.Misc.ExceptionEnricher>()
                .CreateLogger();
        }

    }
}
