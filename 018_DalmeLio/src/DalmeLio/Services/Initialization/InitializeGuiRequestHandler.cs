/*
 * Prepares the GUI at startup. It loads embedded resources from loaded assemblies whose file
 * version info has a fixed company-name prefix. It then installs a skin gate backed by an optional
 * licensing service and applies the saved skin, using its base skin instead when the saved one is
 * gated.
 */
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Models;
using DalmeLio.Services.Jobs;
using MediatR;
using NeatView.Misc;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Services.Initialization
{
    internal class InitializeGuiRequestHandler : IRequestHandler<InitializeGuiRequest>
    {
        public async Task<Unit> Handle(InitializeGuiRequest request, CancellationToken cancellationToken)
        {
            // Dynamic assemblies sort first but are skipped by the check below, as are assemblies
            // with no file location, because version info is read from the file.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().OrderByDescending(x => x.IsDynamic))
            {
                if (!assembly.IsDynamic && !string.IsNullOrEmpty(assembly.Location))
                {
                    // A failure reading version info or loading resources is swallowed, so one bad
                    // assembly does not stop the scan.
                    try
                    {
                        var fileInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                        if (fileInfo.CompanyName?.StartsWith("GalmeTor") == true)
                        {
                            ResourceLoader.LoadAssemblyResources(assembly);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            var settingsCommon = SettingsProvider.Instance.GetSettings<SettingsCommon>();

            var licensingService = ContainerService.GetContainer()?.ResolveOptional<ILicensingService>();
            // With no container or no registered licensing service, every skin is allowed;
            // otherwise each gate call blocks on the async licensing check.
            AppSkin.Current.SkinGate = skinName => licensingService?.IsSkinAllowedAsync(skinName).GetAwaiter().GetResult() ?? true;

            if (!string.IsNullOrEmpty(settingsCommon.Skin))
            {
                // For example, a saved skin that the gate rejects is replaced by whatever BaseOf
                // returns for it.
                var resolvedSkin = AppSkin.Current.IsGated(settingsCommon.Skin)
                    ? AppSkin.Current.BaseOf(settingsCommon.Skin)
                    : settingsCommon.Skin;
                AppSkin.Current.ChangeSkin(resolvedSkin);
            }

            return await Task.FromResult(Unit.Value);
        }
    }
}
