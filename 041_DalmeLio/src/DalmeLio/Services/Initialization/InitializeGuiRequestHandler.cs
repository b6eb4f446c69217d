/*
 * At GUI startup, loads embedded resources from each loaded assembly whose file version info names
 * a given company. It then applies the saved skin and, optionally, a time-of-day theme.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Models;
using DalmeLio.Requests;
using MediatR;
using NeatView.Misc;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Services.Initialization;

[OrderPriority(50)]
public class InitializeGuiRequest : IInitializeServiceRequest;

internal class InitializeGuiRequestHandler : IRequestHandler<InitializeGuiRequest>
{
    public async Task<Unit> Handle(InitializeGuiRequest request, CancellationToken cancellationToken)
    {
        // Sorting on a bool puts assemblies with a file on disk first, and the sort is stable, so
        // the rest keep their order; the check below skips them anyway.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().OrderByDescending(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)))
        {
            if (!assembly.IsDynamic && !string.IsNullOrEmpty(assembly.Location))
            {
                try
                {
                    if (FileVersionInfo.GetVersionInfo(assembly.Location).CompanyName?.StartsWith("Nortedor") == true)
                    {
                        ResourceLoader.LoadAssemblyResources(assembly);
                    }
                }
                catch (Exception)
                { }
            }
        }


        var settings = SettingsProvider.Instance.GetSettings<SettingsCommon>();
        if (!string.IsNullOrEmpty(settings.Skin))
        {
            AppSkin.Current.ChangeSkin(settings.Skin);
        }

        if (settings.AutoChangeTheme)
        {
            // Runs after the saved skin, so it overrides Skin when enabled: an hour from 7 to 18
            // gives Light, so 18:59 is Light while 19:00 and 06:59 are Dark.
            AppSkin.Current.ChangeSkin(DateTime.Now.Hour is < 19 and >= 7 ? "Light" : "Dark");
        }

        return await Task.FromResult(Unit.Value);
    }
}
