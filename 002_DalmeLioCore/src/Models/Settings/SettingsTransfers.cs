/*
 * Holds the user-editable settings for file transfers and raises a change notification through the
 * base class whenever a property is assigned. Most values live in nullable fields that are filled
 * lazily: the first read of an unset field writes its default into the field and returns it, and
 * any explicit assignment replaces it. The constructor computes the download location from the
 * user profile. The two string properties, DownloadLocation and TempFolderPath, have no lazy
 * default, and TempFolderPath stays null until it is set.
 */
using DalmeLio.Core.Base;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsTransfers : SettingsBase
    {
        #region Private
        private string _downloadLocation;
        /// <summary>
        /// A null in these nullable backing fields means "never set"; each getter swaps null for
        /// its default and stores it.
        /// </summary>
        private bool? _chunkedTransfersEnabled;
        private bool? _autoCloseWindowOnTransferFinish;
        private bool? _openWindowsExplorerOnTransferToLocalPc;
        private int? _transferRetryAttempts;
        private int? _chunkSize;
        private int? _bufferSizeKb;
        private int? _parallelFilesPerTransfer;
        private FailedTransferTimeoutMode? _failedTransferTimeoutMode;
        private string _tempFolderPath;
        private TempFolderType? _tempFolderType;
        private bool? _showWarningAboutUnfinishedTransfersOnClose;
        #endregion

        public SettingsTransfers()
        {
            // The value goes through the DownloadLocation setter, so OnPropertyChanged runs during
            // construction, but no handler can be attached yet.
            SetDownloadFolder();
        }

        private void SetDownloadFolder()
        {
            try
            {
                // If USERPROFILE is unset, GetEnvironmentVariable returns null and the result is
                // just "\\Downloads". If the directory is missing, the thrown exception sends
                // control to the fallback below.
                DownloadLocation = Environment.GetEnvironmentVariable("USERPROFILE") + "\\Downloads";
                if (!Directory.Exists(DownloadLocation))
                    throw new Exception("Not found");
            }
            catch (Exception)
            {
                // The fallback is the profile folder itself, with no existence check. It is null
                // when the variable is absent.
                DownloadLocation = Environment.GetEnvironmentVariable("USERPROFILE");
            }
        }

        public string DownloadLocation
        {
            get => _downloadLocation;
            set
            {
                _downloadLocation = value;
                OnPropertyChanged();
            }
        }

        public bool ChunkedTransfersEnabled
        {
            // The first read of an unset value stores true without calling OnPropertyChanged, so
            // listeners hear only of explicit assignments. The other lazy getters behave the same
            // way.
            get => _chunkedTransfersEnabled ?? (_chunkedTransfersEnabled = true).Value;
            set
            {
                _chunkedTransfersEnabled = value;
                OnPropertyChanged();
            }
        }

        public int ChunkSize
        {
            // The default of 50 is written on first read. Nothing here limits the range of
            // assigned values.
            get => _chunkSize ?? (_chunkSize = 50).Value;
            set
            {
                _chunkSize = value;
                OnPropertyChanged();
            }
        }

        public int BufferSizeKb
        {
            get => _bufferSizeKb ?? (_bufferSizeKb = 256).Value; // 256 KB
            set
            {
                _bufferSizeKb = value;
                OnPropertyChanged();
            }
        }

        public int ParallelFilesPerTransfer
        {
            get => _parallelFilesPerTransfer ?? (_parallelFilesPerTransfer = 3).Value; 
            set
            {
                _parallelFilesPerTransfer = value;
                OnPropertyChanged();
            }
        }

        public int TransferRetryAttempts
        {
            get => _transferRetryAttempts ?? (_transferRetryAttempts = 3).Value;
            set
            {
                _transferRetryAttempts = value;
                OnPropertyChanged();
            }
        }

        public FailedTransferTimeoutMode FailedTransferTimeoutMode
        {
            // Unless it is assigned, the mode becomes Exponential on first read.
            get => _failedTransferTimeoutMode ?? (_failedTransferTimeoutMode = FailedTransferTimeoutMode.Exponential).Value;
            set
            {
                _failedTransferTimeoutMode = value;
                OnPropertyChanged();
            }
        }

        public bool AutoCloseWindowOnTransferFinish
        {
            get => _autoCloseWindowOnTransferFinish ?? (_autoCloseWindowOnTransferFinish = true).Value;
            set
            {
                _autoCloseWindowOnTransferFinish = value;
                OnPropertyChanged();
            }
        }

        public bool ShowWarningAboutUnfinishedTransfersOnClose
        {
            get => _showWarningAboutUnfinishedTransfersOnClose ?? (_showWarningAboutUnfinishedTransfersOnClose = true).Value;
            set
            {
                _showWarningAboutUnfinishedTransfersOnClose = value;
                OnPropertyChanged();
            }
        }

        public bool OpenWindowsExplorerOnTransferToLocalPc
        {
            // This is the only boolean here whose lazy default is false.
            get => _openWindowsExplorerOnTransferToLocalPc ?? (_openWindowsExplorerOnTransferToLocalPc = false).Value;
            set
            {
                _openWindowsExplorerOnTransferToLocalPc = value;
                OnPropertyChanged();
            }
        }

        public string TempFolderPath
        {
            // Unlike the other settings, this has no default and returns null until assigned.
            get => _tempFolderPath;
            set
            {
                _tempFolderPath = value;
                OnPropertyChanged();
            }
        }

        public TempFolderType TempFolderType
        {
            // Unless it is assigned, the type becomes AppManaged on first read.
            get => _tempFolderType ?? (_tempFolderType = TempFolderType.AppManaged).Value;
            set
            {
                _tempFolderType = value;
                OnPropertyChanged();
            }
        }
    }
}
