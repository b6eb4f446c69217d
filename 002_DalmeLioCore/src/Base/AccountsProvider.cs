using DalmeLio.Core.Services;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Holds the process-wide accounts service; Instance is null until SetProvider is called.
    /// </summary>
    public static class AccountsProvider
    {
        public static IAccountsService Instance { get; private set; }

        public static void SetProvider(IAccountsService accountsService)
        {
            Instance = accountsService;
        }
    }
}
