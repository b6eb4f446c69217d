using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using Xunit;

namespace DalmeLio.Tests
{
    /// <summary>
    /// Builds the program's container once, as the program does at start-up.
    /// </summary>
    public static class ContainerFixture
    {
        private static readonly object Lock = new object();
        private static IContainer _container;
        private static Task _schedulerStarted;

        public static IContainer Container
        {
            get
            {
                lock (Lock)
                {
                    if (_container == null)
                    {
                        // The program's own start-up, as the command line runs it: a fresh data
                        // folder, LiteDB, settings, the container with Services/ and Modules/.
                        Global.SimulateFirstLaunch = true;
                        DalmeLio.Cli.CliBootstrap.Initialize();
                        _container = ContainerService.GetContainer();
                        ProgramAccounts = AccountsProvider.Instance;
                        ProgramAppInfo = AppInfoProvider.Instance;
                    }
                    return _container;
                }
            }
        }

        /// <summary>The program's accounts service (tests that set their own put it back).</summary>
        public static IAccountsService ProgramAccounts { get; private set; }

        /// <summary>The program's data folder (tests that set their own put it back).</summary>
        public static IAppInfoService ProgramAppInfo { get; private set; }

        public static Task StartSchedulerOnce(ISchedulerService scheduler)
        {
            lock (Lock)
                return _schedulerStarted ??= scheduler.Start();
        }

        public static string TempFolder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "DalmeLio.Tests", name + "-" + Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }
    }

    [CollectionDefinition("Container")]
    public class ContainerCollection
    {
    }
}
