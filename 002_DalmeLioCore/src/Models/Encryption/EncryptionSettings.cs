/*
 * Mutable password and key-derivation iteration count; iterations start at 200000 unless set.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Core.Models.Encryption
{
    public class EncryptionSettings
    {
        public EncryptionSettings()
        {
        }

        public string Password { get; set; }

        public int KdfIterations { get; set; } = DefaultKdfIterations;

        /// <summary>
        /// SettingsEncryption also reads this constant as its fallback.
        /// </summary>
        public const int DefaultKdfIterations = 200000;
    }
}
