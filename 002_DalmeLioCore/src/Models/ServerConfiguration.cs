/*
 * Process-wide server flags held in a replaceable static instance, which starts as an all-false
 * object.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Core.Models
{
    public class ServerConfiguration
    {
        private static ServerConfiguration instance = new ServerConfiguration();

		public ServerConfiguration()
		{
		}

		public static ServerConfiguration Instance => instance;

		public bool ShowDropboxWarningMessage { get; set; }

        public bool ShowGoogleDriveWarningMessage { get; set; }

        public bool ShowOneDriveWarningMessage { get; set; }

        public bool UrlShortenerDisabled { get; set; }

        /// <summary>
        /// Swaps the shared instance; anyone holding the previous object keeps reading that one.
        /// Null is not rejected.
        /// </summary>
        public static void SetInstance(ServerConfiguration serverConfiguration) => instance = serverConfiguration;
    }
}
