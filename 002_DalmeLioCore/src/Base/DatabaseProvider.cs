/*
 * Holds one process-wide storage service: Set replaces it, and Service stays null until Set is
 * first called.
 */
using DalmeLio.Core.Services.Storage;

namespace DalmeLio.Core.Base
{
    public static class DatabaseProvider
    {
#region types/fields

public static IStorageService Service { get; private set; }

#endregion

#region public methods

public static void Set(IStorageService storageService)
        {
            Service = storageService;
        }

#endregion
    }
}
