/*
 * Wraps one FileEntryBase for a transfer and adds per-transfer status around it: bytes moved,
 * error details, state, upload URI, tag and a file that a replace will remove. The remaining
 * properties read straight from the wrapped entry, and DownloadUrl also writes to it.
 * FileProcessor sets ExistingFileToDelete when a same-named file is replaced, and clears it after
 * the rename succeeds.
 */
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers {
    public partial class TransferFile {

        /// <summary>
        /// Assigned once in the constructor and never replaced, though the entry's own properties
        /// can still change.
        /// </summary>
        private readonly FileEntryBase _file;

        /// <summary>
        /// FileProcessor.Process resets this to zero before each attempt, so it counts only the
        /// current try.
        /// </summary>
        private long _transferredBytes;

        private string _errorDetails;

        private ItemTransferState _state;

        private string _uploadUri;
        private string _tag;

        private FileEntryBase _existingFileToDelete;

        public TransferFile(FileEntryBase item) {
            this._file = item;

            var doSomething = this.File;
        }

        public FileEntryBase File {
            get { return _file; }
        }

        public long TransferredBytes {
            get { return _transferredBytes; }
            set { _transferredBytes = value; }
        }

        /// <summary>
        /// Comes from the wrapped entry, so wrappers around the same entry report the same ID.
        /// </summary>
        public string ID {
            get { return File.ID; }
        }

        public string ErrorDetails {
            get { return _errorDetails; }
            set { _errorDetails = value; }
        }

        public ItemTransferState State {
            get { return _state; }
            set { _state = value; }
        }

        public string UploadUri {
            get { return _uploadUri; }
            set { _uploadUri = value; }
        }
        
        public string Tag {
            get { return _tag; }
            set { _tag = value; }
        }

        #region implement FileEntryBase

        public string MimeType {
            get {
                return File.MimeType;
            }
        }

        public string Name {
            get {
                return File.Name;
            }
        }

        public string DownloadUrl {
            get {
                return File.DownloadUrl;
            }
            // Writes to the wrapped entry, so anyone else holding that entry sees the new URL.
            set {
                File.DownloadUrl = value;
            }
        }

        public long Size {
            get {
                return File.Size;
            }
        }

        public bool IsDirectory {
            get {
                return File.IsDirectory;
            }
        }

        public string FullName {
            get {
                return File.FullName;
            }
        }

        public int AccountId {
            get {
                return File.AccountId;
            }
        }
        
        /// <summary>
        /// Holds the destination file that a Replace decision will remove;
        /// FileProcessor.RenameConflict gives its name to the new file and then sets this back to
        /// null.
        /// </summary>
        public FileEntryBase ExistingFileToDelete {
            get { return _existingFileToDelete; }
            set { _existingFileToDelete = value; }
        }

        #endregion
    }
}
