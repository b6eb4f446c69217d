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
                        ContainerService.Initialize(TempFolder("modules"));
                        _container = ContainerService.GetContainer();
                    }
                    return _container;
                }
            }
        }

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
