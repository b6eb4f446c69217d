using System;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using Serilog;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// The command line is a feature of the Pro and Max plans: anything else (no licence, an
    /// expired one, a lower plan, a licensing service that can't answer) refuses with exit code 4.
    /// </summary>
    public static class LicenseCheck
    {
        public const int ExitCode = 4;

        public static void EnsureProOrMax()
        {
            string tier = null;
            try
            {
                var licensing = ContainerService.GetContainer()?.ResolveOptional<ILicensingService>();
                if (licensing != null && licensing.IsActive().GetAwaiter().GetResult())
                {
                    var info = licensing.GetInfo().GetAwaiter().GetResult();
                    if (info != null && !info.IsExpired)
                        tier = info.Tier;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Licence check failed");
            }

            if (!IsProOrMax(tier))
                throw new CliException(ExitCode,
                    "the command line needs a DalmeLio Pro or Max licence; activate one in DalmeLio (Settings > Licence).");
        }

        private static bool IsProOrMax(string tier)
        {
            return string.Equals(tier, "Pro", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(tier, "Max", StringComparison.OrdinalIgnoreCase);
        }
    }
}
