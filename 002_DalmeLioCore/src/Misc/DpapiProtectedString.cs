using System;
using System.Security.Cryptography;
using System.Text;

namespace DalmeLio.Core.Misc
{
    /// <summary>
    /// Protects strings with Windows DPAPI so only the same user account can read them back.
    /// </summary>
    public static class DpapiProtectedString
    {
        // Binds the protected value to this application so a protected string
        // produced elsewhere cannot simply be decoded here. The current Windows
        // user account stays the access boundary.
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("DalmeLio.ProtectedString.v1");

        /// <summary>
        /// Returns null for null or empty input, so an empty string does not round-trip.
        /// </summary>
        public static string Protect(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return null;
            }

            byte[] clear = Encoding.UTF8.GetBytes(plainText);
            byte[] cipher = ProtectedData.Protect(clear, Entropy, DataProtectionScope.CurrentUser);
            // Wipes the plaintext bytes so they do not stay in memory after encryption.
            Array.Clear(clear, 0, clear.Length);
            return Convert.ToBase64String(cipher);
        }

        /// <summary>
        /// Returns null for empty input and for any value that is not valid Base64 or fails to
        /// decrypt.
        /// </summary>
        public static string Unprotect(string protectedText)
        {
            if (string.IsNullOrEmpty(protectedText))
            {
                return null;
            }

            try
            {
                byte[] cipher = Convert.FromBase64String(protectedText);
                byte[] clear = ProtectedData.Unprotect(cipher, Entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(clear);
            }
            catch (Exception)
            {
                // The value was encrypted under another Windows account, under
                // different entropy, or is corrupt. Treat it as unusable.
                return null;
            }
        }
    }
}
