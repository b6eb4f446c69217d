namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Provides a global configuration of the service URL base,
    /// brand name, tagline and trial periods.
    /// </summary>
    public static class ServiceEndpoints
    {
        /// <summary>
        /// Process-wide defaults; setters have no validation or locking, so set them once at
        /// startup before use.
        /// </summary>
        private static string _baseUrl = "https://dalmelio.com";
        private static string _brandName = "DalmeLio";
        private static string _tagline = "Fast and friendly FTP";
        /// <summary>
        /// Trial lengths are in days.
        /// </summary>
        private static int _trialDays = 30;
        private static int _trialExtensionDays = 14;

        /// <summary>
        /// The environment variable DALMELIO_BASE_URL, where set, points a run at another server
        /// (e.g. the licence server stand-in on 127.0.0.1).
        /// </summary>
        public static string BaseUrl
        {
            get => System.Environment.GetEnvironmentVariable("DALMELIO_BASE_URL") ?? _baseUrl;
            set
            {
                _baseUrl = value;
            }
        }

        /// <summary>Brand of the shared OAuth connector that signs accounts in for the program.</summary>
        public static string FirstPartyAuthBackendBrandName { get; set; } = "DalmeLio";

        public static string BrandName
        {
            get => _brandName;
            set
            {
                _brandName = value;
            }
        }

        public static string Tagline
        {
            get => _tagline;
            set
            {
                _tagline = value;
            }
        }

        public static int TrialDays
        {
            get => _trialDays;
            set
            {
                _trialDays = value;
            }
        }

        public static int TrialExtensionDays
        {
            get => _trialExtensionDays;
            set
            {
                _trialExtensionDays = value;
            }
        }
    }
}
