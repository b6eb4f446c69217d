/*
 * Declares an empty SettingsMisc settings section and a plain holder of compression options:
 * level, password and protection level. These options have no defaults and no change notification.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsMisc : SettingsBase
    {
        public SettingsMisc()
        {
        }
    }
}
namespace DalmeLio.Core.Models.Compression
{
    /// <summary>
    /// Unlike SettingsCompression, these values start at 0 and null.
    /// </summary>
    public class CompressionSettings
    {
        public int CompressionLevel
        {
            get; set;
        }

        public string Password
        {
            get; set;
        }

        public int ProtectionLevel
        {
            get; set;
        }
    }
}
