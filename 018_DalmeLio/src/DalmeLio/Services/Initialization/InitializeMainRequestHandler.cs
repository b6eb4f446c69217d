/*
 * Runs the main startup step in a fixed order. It logs the version, registers three HTTP handlers,
 * initializes UI automation, starts a server watchdog in the background, initializes apps, loads
 * accounts, and finally starts the scheduler. Apps and accounts each have their own catch, so a
 * failure there is logged and the later steps still run. The outer catch logs anything else, so
 * Handle returns normally even when a step throws.
 */
using DalmeLio.Apps;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using MediatR;
using RalroRel.HttpServer;
using Serilog;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Services.Initialization
{
    [OrderPriority(20)]
    public class InitializeMainRequest : Dalmelio.Requests.IInitializeServiceRequest
    {
    }

    internal class InitializeMainRequestHandler : IRequestHandler<InitializeMainRequest>
    {
        private readonly ISchedulerService _schedulerService;

        public InitializeMainRequestHandler(ISchedulerService schedulerService)
        {
            _schedulerService = schedulerService;
        }

        public async Task<Unit> Handle(InitializeMainRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                Log.Information("Application starting v{version}", version);

                HttpServer.AddHandler(new WindowController());
                HttpServer.AddHandler(Dialogs.Misc.AddAccountHttpHandler.Instance);
                HttpServer.AddHandler(new DalmeLio.Services.HttpHandlers.McpHttpController());
                UiAutomationTools.Initialize();

                // The watchdog task is discarded and not awaited, so startup goes on at once and
                // its exceptions are not observed here; the token only stops it if it is already
                // cancelled before the task starts.
                _ = Task.Run(ServerWatchdog.StartAsync, cancellationToken);

                try
                {
                    AppsManager.Instance.Initialize();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Initializing apps manager error");
                }

                try
                {
                    // Init runs before LoadAccounts; if Init throws, loading is skipped, but the
                    // scheduler below still starts.
                    AccountsProvider.Instance.Init();
                    AccountsProvider.Instance.LoadAccounts();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Loading accounts error");
                }

                // The scheduler starts last, after apps and accounts have been set up.
                await _schedulerService.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Initializing main service error");
            }

            return await Task.FromResult(Unit.Value);
        }
    }
}
