/*
 * Holds one process-wide settings service that Set replaces and Instance returns; Instance stays
 * null until Set is first called.
 */
namespace DalmeLio.Core.Base
{
    public static class SettingsProvider
    {
        private static ISettingsService _instance;

        public static ISettingsService Instance
        {
            get
            {
                return _instance;
            }

            private set
            {
                _instance = value;
            }
        }

        public static void Set(ISettingsService settingsService)
        {
            Instance = settingsService;
        }
    }
}
