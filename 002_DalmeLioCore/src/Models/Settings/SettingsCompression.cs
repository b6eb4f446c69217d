/*
 * Settings section for compression level and protection level, defaulting to 5 and 256 on first
 * read. Both setters always raise change notification and apply no range checks.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;
using System.Diagnostics.CodeAnalysis;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsCompression : SettingsBase
    {
        private int? _compressionLevel;
        private int? _protectionLevel;

        public SettingsCompression()
        {
        }

        public int CompressionLevel
        {
            // The default is written into the field on first read, so afterwards the nullable
            // field no longer signals that the value was never set.
            get => _compressionLevel ?? (_compressionLevel = 5).Value;
            set
            {
                _compressionLevel = value;
                OnPropertyChanged(nameof(CompressionLevel));
            }
        }

        public int ProtectionLevel
        {
            get => _protectionLevel ?? (_protectionLevel = 256).Value;
            set
            {
                _protectionLevel = value;
                OnPropertyChanged(nameof(ProtectionLevel));
            }
        }
    }
}
