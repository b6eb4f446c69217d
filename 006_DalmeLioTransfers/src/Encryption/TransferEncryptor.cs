using System;
using System.Collections.Generic;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Encryption;
using DalmeLio.Transfers.Encryption.Crypto;

namespace DalmeLio.Transfers.Encryption
{
    /// <summary>
    /// Makes the files of an encrypting transfer into containers: every file gets its own plan
    /// (salt, key) and its name gets the container extension, or the name chosen by the user when
    /// a single file is encrypted. Folders keep their names.
    /// </summary>
    public class TransferEncryptor
    {
        private readonly Transfers.Transfer transfer;
        private readonly string fileName;
        private readonly EncryptionSettings settings;
        /// <summary>
        /// Keyed by item instance, like the decryptor's plans, so FileProcessor finds the plan of
        /// the very entry it sends.
        /// </summary>
        private readonly Dictionary<FileEntryBase, DalmelioEncryptionContainer.EncryptionPlan> plans = new();
        private readonly object sync = new();

        public TransferEncryptor(Transfers.Transfer transfer, string fileName, EncryptionSettings settings)
        {
            if (settings == null || string.IsNullOrEmpty(settings.Password))
                throw new ArgumentException("Encryption needs a password.", nameof(settings));
            this.transfer = transfer;
            this.fileName = string.IsNullOrWhiteSpace(fileName) ? null : fileName.Trim();
            this.settings = settings;
        }

        /// <summary>
        /// The name chosen for a single encrypted file, or null for the default names.
        /// </summary>
        public string FileName => fileName;

        public int KdfIterations => settings.KdfIterations > 0 ? settings.KdfIterations : EncryptionSettings.DefaultKdfIterations;

        /// <summary>
        /// Returns null for a null item, a folder, or an item that was not prepared.
        /// </summary>
        public DalmelioEncryptionContainer.EncryptionPlan GetPlan(FileEntryBase item)
        {
            if (item is null || item.IsDirectory)
                return null;
            lock (sync)
            {
                return plans.TryGetValue(item, out var plan) ? plan : null;
            }
        }

        /// <summary>
        /// Creates the plan of a file and gives it its container name. Runs once per item;
        /// <paramref name="isSingleRootFile"/> applies the chosen file name.
        /// </summary>
        internal void Prepare(TransferFile item, bool isSingleRootFile)
        {
            if (item?.File == null || item.IsDirectory)
                return;
            lock (sync)
            {
                if (plans.ContainsKey(item.File))
                    return;
                plans[item.File] = DalmelioEncryptionContainer.CreateEncryptionPlan(Math.Max(0, item.Size), settings.Password, KdfIterations);
            }

            var name = isSingleRootFile && fileName != null ? fileName : item.Name + "." + DalmelioEncryptionContainer.EncryptionExtension;
            item.File.Name = name;
        }
    }
}
