using System.Collections.Generic;
using DalmeLio.Core.Models;

namespace DalmeLio.Apps
{
    /// <summary>
    /// A factory that offers several apps for one file (e.g. each installed program).
    /// </summary>
    public interface IMultipleInstancesApp
    {
        List<AppBase> CreateInstancesIfCanOpen(FileEntryBase file, OpenType openType);
    }
}
