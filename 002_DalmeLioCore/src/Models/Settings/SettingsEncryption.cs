/*
 * Settings section for the key-derivation iteration count and a remembered password kept only in
 * DPAPI-protected form. RememberedPassword converts on each access: reading unprotects the stored
 * string, and writing protects it. Writing null or empty clears the field. All changes flow
 * through ProtectedPassword, which raises notifications for all three password properties.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Encryption;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;
using System.Diagnostics.CodeAnalysis;
using DalmeLio.Core.Security;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsEncryption : SettingsBase
    {
        private int? _kdfIterations;
        private string _protectedPassword;

        public SettingsEncryption()
        {
        }

        public int KdfIterations
        {
            // Falls back to EncryptionSettings.DefaultKdfIterations, 200000, and stores it in the
            // field.
            get => _kdfIterations ?? (_kdfIterations = EncryptionSettings.DefaultKdfIterations).Value;
            set
            {
                _kdfIterations = value;
                OnPropertyChanged(nameof(KdfIterations));
            }
        }

        public string ProtectedPassword
        {
            get => _protectedPassword;
            set
            {
                if (value == _protectedPassword) return;
                _protectedPassword = value;
                OnPropertyChanged(nameof(ProtectedPassword));
                OnPropertyChanged(nameof(RememberedPassword));
                OnPropertyChanged(nameof(HasRememberedPassword));
            }
        }

        public string RememberedPassword
        {
            get => DpapiProtectedString.Unprotect(_protectedPassword);
            set => ProtectedPassword = string.IsNullOrEmpty(value) ? null : DpapiProtectedString.Protect(value);
        }

        public bool HasRememberedPassword => !string.IsNullOrEmpty(_protectedPassword);
    }
}
