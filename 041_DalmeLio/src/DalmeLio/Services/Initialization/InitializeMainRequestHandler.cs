/*
 * Runs the main startup step. It logs the version, registers HTTP handlers, initializes UI
 * automation and starts background work without waiting. It then initializes apps and accounts and
 * finally starts the scheduler. The apps and accounts steps each have their own try/catch, so a
 * failure there is logged and later steps still run. Any other exception ends the step early and
 * is logged as an init error.
 */
using DalmeLio.Apps;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Misc;
using DalmeLio.Models;
using DalmeLio.Requests;
using MediatR;
using NeatView.Misc;
using RalroRel.HttpServer;
using Serilog;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Services.Initialization;

[OrderPriority(20)]
public class InitializeMainRequest : IInitializeServiceRequest;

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
            Log.Information("DalmeLio Version {ProductVersion}", Assembly.GetExecutingAssembly().GetName().Version);

            HttpServer.AddHandler(new WindowHttpController());
            HttpServer.AddHandler(AddAccountHttpHandler.Instance);
            HttpServer.AddHandler(new DalmeLio.Services.HttpHandlers.McpHttpController());
            UiAutomationTools.Initialize();

            // The task is discarded, so exceptions from BackgroundTasks.InitializeAsync are not
            // observed here; the token can only cancel it before it starts.
            _ = Task.Run(BackgroundTasks.InitializeAsync, cancellationToken);

            try
            {
                AppsManager.Instance.Initialize();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error initializing apps");
            }

            try
            {
                AccountsProvider.Instance.Init();
                // Skipped if Init throws, since both share one try block.
                AccountsProvider.Instance.LoadAccounts();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error initializing AccountsProvider");
            }

            // Reached even if apps or accounts failed, but not if HTTP registration or UI
            // automation init threw.
            await _schedulerService.Start();
        }
        catch (Exception e)
        {
            Log.Error(e, "Init error");
        }

        return await Task.FromResult(Unit.Value);
    }
}
