/*
 * Fills an Autofac container builder with the application's services and logging. The first block
 * maps services to interfaces, mostly as singletons, several taken from existing static instances.
 * The second block builds the Serilog logger, then registers its viewer sink, the logger itself
 * and a Microsoft.Extensions.Logging factory with generic ILogger<T> bridged to it.
 */
using Autofac;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Dialogs.Extras.ViewModels.LogViewer;
using DalmeLio.Dialogs.ViewModels.RecentFiles;
using DalmeLio.Services;
using DalmeLio.Transfers.GUI.Services.Implementation;
using DalmeLio.Transfers.Services;
using Microsoft.Extensions.Logging;
using Serilog;
using ILogger = Serilog.ILogger;

namespace DalmeLio
{
    public class ContainerRegistration: IServicesRegistration
    {
        /// <summary>
        /// Registers services for dependency injection.
        /// </summary>
        public void Register(ContainerBuilder builder)
        {
            {
                // Prebuilt instances are handed over, so the container returns the same object
                // that the static provider holds.
                builder.RegisterInstance(AppInfoProvider.Instance).As<IAppInfoService>().SingleInstance()  ;

            
                builder.RegisterType<UpdateService>().As<IUpdateService>().SingleInstance() ;

                builder.RegisterType<EasyCachingCacheService>().As<ICacheService>().SingleInstance() ;

                builder.RegisterType<WindowedTransferService>().As<WindowedTransferService>().SingleInstance() ;
                // WindowedTransferService resolves only by its concrete type; ITransferService
                // consumers get TransferDispatcher.
                builder.RegisterType<TransferDispatcher>().As<ITransferService>().SingleInstance() ;
                    
                // Without SingleInstance these use Autofac's default lifetime, so each resolve
                // builds a new object.
                builder.RegisterType<CloudBrowserService>().As<IBrowserViewModelService>();
                builder.RegisterType<RecentFilesViewModelService>().As<RecentFilesViewModelService>();

                builder.RegisterType<LicensingService>().As<ILicensingService>().SingleInstance();
                builder.RegisterType<PopupNotificationHandler>().As<IAsyncHandler>() ;
                builder.RegisterInstance(SettingsProvider.Instance).As<ISettingsService>() ;
                
                builder.RegisterInstance(DatabaseProvider.Service).As<IStorageService>().SingleInstance();
            }
            {
                var	logViewerSink = new LogViewerSink();
                // Has to run before Log.Logger is registered below, or the container would keep
                // the logger that existed before configuration.
                ConfigureLogging(logViewerSink);
                
                builder.RegisterInstance(logViewerSink).SingleInstance();
                builder.RegisterInstance(Log.Logger).As<ILogger>();

                // AddSerilog with no logger argument forwards to the static Log.Logger configured
                // above.
                var logger = LoggerFactory.Create(factory => factory.AddSerilog());
                builder.RegisterInstance(logger).As<ILoggerFactory>().SingleInstance();
                builder.RegisterGeneric(typeof(Logger<>)).As(typeof(Microsoft.Extensions.Logging.ILogger<>)).SingleInstance();
            }
        }

        private void ConfigureLogging(LogViewerSink logViewerSink)
        {
            var logFile = System.IO.Path.Combine(AppInfoProvider.Instance.DataDir, "Logs", "log.txt");
            var outputTemplate = "{Timestamp:yy-MM-dd HH:mm:ss} [{Level}] [{SourceContext}] {Message}{NewLine}{Exception}";
            // Files roll daily with the date inserted into the name, five are kept, each capped at
            // 1073741824 bytes; sources named under Microsoft are cut below Information.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(logFile, rollingInterval: RollingInterval.Day, outputTemplate: outputTemplate, retainedFileCountLimit: 5, fileSizeLimitBytes: 1073741824)
                .WriteTo.Sink(logViewerSink, Serilog.Events.LogEventLevel.Verbose)
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Information)
                .Enrich.With<ExceptionEnricher>()
                .CreateLogger();
        }
    }
}
