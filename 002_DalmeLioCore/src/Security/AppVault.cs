using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using Newtonsoft.Json;

namespace DalmeLio.Core.Security
{
    /// <summary>
    /// Holds the key that encrypts the [SensitiveData] values at rest (see VaultMapping). Without an
    /// app-lock password the key is kept in DataDir/vault.key, protected with DPAPI where Windows
    /// offers it; with a password the key is stored wrapped by a key derived from it, and the vault
    /// stays locked until TryUnlock.
    /// </summary>
    public static class AppVault
    {
        private const string FileName = "vault.key";
        private const string CipherPrefix = "vault:";
        private const int Iterations = 200000;
        private static readonly object Sync = new object();
        private static VaultFile _file;
        private static string _path;
        private static byte[] _key;

        public static bool IsPasswordSet => _file?.Salt != null;

        public static bool IsLocked => IsPasswordSet && _key == null;

        /// <summary>
        /// Reads the vault file of the data folder, creating a new key when there is none. A vault
        /// with a password starts locked.
        /// </summary>
        public static void Initialize()
        {
            lock (Sync)
            {
                _path = Path.Combine(AppInfoProvider.Instance.DataDir, FileName);
                _key = null;
                _file = File.Exists(_path) ? JsonConvert.DeserializeObject<VaultFile>(File.ReadAllText(_path)) : null;
                if (_file == null)
                {
                    NewKey();
                }
                else if (!IsPasswordSet)
                {
                    _key = UnprotectKey(_file.Key);
                }
            }
        }

        public static bool TryUnlock(string password)
        {
            lock (Sync)
            {
                if (!IsPasswordSet)
                    return true;
                var key = Unwrap(password);
                if (key == null)
                    return false;
                _key = key;
                return true;
            }
        }

        public static void Lock()
        {
            lock (Sync)
            {
                if (IsPasswordSet)
                    _key = null;
            }
        }

        public static void SetLockPassword(string password)
        {
            lock (Sync)
            {
                if (_key == null)
                    throw new InvalidOperationException("The vault is locked.");
                var salt = RandomNumberGenerator.GetBytes(16);
                _file = new VaultFile { Salt = Convert.ToBase64String(salt), Key = Seal(DeriveKey(password, salt), _key) };
                Save();
            }
        }

        public static bool TryRemoveLockPassword(string password)
        {
            lock (Sync)
            {
                var key = IsPasswordSet ? Unwrap(password) : _key;
                if (key == null)
                    return false;
                _key = key;
                _file = new VaultFile { Key = ProtectKey(key) };
                Save();
                return true;
            }
        }

        /// <summary>
        /// Drops the password together with the key it guarded: the secrets sealed with the old key
        /// can no longer be read and have to be entered again.
        /// </summary>
        public static void ResetForgottenPassword()
        {
            lock (Sync)
            {
                NewKey();
            }
        }

        /// <summary>
        /// Seals a value with the vault key; the value stays as it is while the vault has no key.
        /// </summary>
        public static string Protect(string plainText)
        {
            var key = _key;
            if (string.IsNullOrEmpty(plainText) || key == null)
                return plainText;
            return CipherPrefix + Seal(key, Encoding.UTF8.GetBytes(plainText));
        }

        public static bool IsProtected(string value) => value != null && value.StartsWith(CipherPrefix, StringComparison.Ordinal);

        /// <summary>
        /// Opens a sealed value; null when the vault is locked or the value was sealed with another key.
        /// </summary>
        public static string Unprotect(string value)
        {
            if (!IsProtected(value))
                return value;
            var key = _key;
            var clear = key == null ? null : Open(key, value.Substring(CipherPrefix.Length));
            return clear == null ? null : Encoding.UTF8.GetString(clear);
        }

        private static void NewKey()
        {
            _key = RandomNumberGenerator.GetBytes(32);
            _file = new VaultFile { Key = ProtectKey(_key) };
            Save();
        }

        private static byte[] Unwrap(string password)
        {
            return string.IsNullOrEmpty(password) ? null : Open(DeriveKey(password, Convert.FromBase64String(_file.Salt)), _file.Key);
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
        }

        private static string ProtectKey(byte[] key)
        {
            var text = Convert.ToBase64String(key);
            return OperatingSystem.IsWindows() ? DpapiProtectedString.Protect(text) : text;
        }

        private static byte[] UnprotectKey(string stored)
        {
            var text = OperatingSystem.IsWindows() ? DpapiProtectedString.Unprotect(stored) : stored;
            return text == null ? null : Convert.FromBase64String(text);
        }

        private static string Seal(byte[] key, byte[] clear)
        {
            var nonce = RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize);
            var tag = new byte[AesGcm.TagByteSizes.MaxSize];
            var cipher = new byte[clear.Length];
            using (var aes = new AesGcm(key, tag.Length))
                aes.Encrypt(nonce, clear, cipher, tag);
            var result = new byte[nonce.Length + tag.Length + cipher.Length];
            nonce.CopyTo(result, 0);
            tag.CopyTo(result, nonce.Length);
            cipher.CopyTo(result, nonce.Length + tag.Length);
            return Convert.ToBase64String(result);
        }

        private static byte[] Open(byte[] key, string sealedText)
        {
            try
            {
                var data = Convert.FromBase64String(sealedText);
                int nonceSize = AesGcm.NonceByteSizes.MaxSize, tagSize = AesGcm.TagByteSizes.MaxSize;
                var clear = new byte[data.Length - nonceSize - tagSize];
                using (var aes = new AesGcm(key, tagSize))
                    aes.Decrypt(data.AsSpan(0, nonceSize), data.AsSpan(nonceSize + tagSize), data.AsSpan(nonceSize, tagSize), clear);
                return clear;
            }
            catch (Exception)
            {
                // A wrong password or another key: the value can't be opened.
                return null;
            }
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(_file));
        }

        private sealed class VaultFile
        {
            public string Salt { get; set; }

            public string Key { get; set; }
        }
    }
}
