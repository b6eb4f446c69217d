using System;
using App.Views;
using DalmeLio.BackupSync.ViewModels.Backup;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Endpoints and branding are set before anything else so later start-up code reads them.
        DalmeLio.Core.Base.ServiceEndpoints.BaseUrl = "https://calvotec.de";
        DalmeLio.Core.Base.ServiceEndpoints.BrandName = "BackupKit";
        DalmeLio.Core.Base.ServiceEndpoints.Tagline = "CalvoTec Edition";
        DalmeLio.Core.Base.ServiceEndpoints.TrialDays = 30;
        DalmeLio.Models.Activity.ActivitySources.Available = new[]
        {
            DalmeLio.Models.Activity.ActivitySource.Backup,
        };
        BackupTab.HostFactory = items =>
        {
            var page = DalmeLio.Core.Misc.ContainerExtensions.BuildUp(new DalmeLio.ViewModels.Backup.BackupPageVm());
            page.FilterByMissedBackups = items;
            return page;
        };

        // "--mcp" / "--dev-mcp": this process is the MCP stdio proxy for an AI client (018 McpProxyLauncher); it
        // forwards to the running app's local HTTP server and shows no window.
        if (McpProxyLauncher.HasDataDirFlag(args))
        {
            McpProxyLauncher.RunMcpProxyAsync(args).GetAwaiter().GetResult();
            return;
        }

        // Resolver hook is installed before the application runs so dependent assemblies load
        // through it.
        AssemblyResolver.Initialize(null);
        AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.ResolveAssembly;

        RunApplication();
    }

    private static void RunApplication()
    {
        var application = new App2();
        application.Run();
    }
}
