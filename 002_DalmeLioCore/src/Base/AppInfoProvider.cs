namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Static service locator for the host's <see cref="IAppInfoService"/>.
    /// </summary>
    public static class AppInfoProvider
    {
        private static IAppInfoService appInfoService;

        /// <summary>
        /// Null until Set is called; callers read it without a check.
        /// </summary>
        public static IAppInfoService Instance => appInfoService;

        public static void Set(IAppInfoService appInfoService)
        {
            AppInfoProvider.appInfoService = appInfoService;
        }
    }
}
