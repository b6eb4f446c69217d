/*
 * Shows two file entries next to each other with their names and modification times, so the user
 * can choose to skip or overwrite. The constructor wraps both entries as browser items and formats
 * their times once. The caller checks IsSkip and IsOverwrite after the dialog closes.
 */
using System.Windows.Input;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.GUI.Views;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    public class FilesCompareDialogViewModel : DialogViewModel<FilesCompareDialog>
    {
        private readonly BrowserItemViewModel _sourceFile;
        private readonly BrowserItemViewModel _targetFile;

        private bool _isSkip;
        private bool _isOverwrite;
        /// <summary>
        /// A dash is shown when an entry has no modification time; Initialize replaces it only when
        /// a value exists.
        /// </summary>
        private string _sourceModificationTime = "-";
        private string _targetModificationTime = "-";

        /// <summary>
        /// Initialize runs here, so both time strings are fixed for the whole life of the dialog.
        /// </summary>
        public FilesCompareDialogViewModel(FileEntryBase source, FileEntryBase target)
        {
            _sourceFile = new StorageContentItemViewModel(source);
            _targetFile = new StorageContentItemViewModel(target);
            Initialize();
        }

        public BrowserItemViewModel SourceFile
        {
            get { return _sourceFile; }
        }

        public BrowserItemViewModel TargetFile
        {
            get { return _targetFile; }
        }

        /// <summary>
        /// Taken from the source entry only; the target's name is not checked against it.
        /// </summary>
        public string Filename
        {
            get { return SourceFile.Name; }
        }

        public ICommand SkipCommand
        {
            get { return new DelegateCommand(OnSkip); }
        }

        public string SourceModificationTime
        {
            get { return _sourceModificationTime; }
            private set { _sourceModificationTime = value; }
        }

        public string TargetModificationTime
        {
            get { return _targetModificationTime; }
            private set { _targetModificationTime = value; }
        }

        public ICommand OverwriteCommand
        {
            get
            {
                return new DelegateCommand(OnOverwrite);
            }
        }

        /// <summary>
        /// Both flags stay false if the dialog is closed without a button, and at most one of them
        /// is set because each handler closes the dialog.
        /// </summary>
        public bool IsSkip
        {
            get { return _isSkip; }
            private set { _isSkip = value; }
        }

        public bool IsOverwrite
        {
            get { return _isOverwrite; }
            private set { _isOverwrite = value; }
        }

        private void OnSkip()
        {
            IsSkip = true;
            CloseDialog(true);
        }

        private void OnOverwrite()
        {
            IsOverwrite = true;
            CloseDialog(true);
        }

        /// <summary>
        /// Formats each time as the current culture's short date, a space, then its short time.
        /// Each side is handled on its own, so one entry can show a time while the other still
        /// shows the dash.
        /// </summary>
        private void Initialize()
        {
            if (SourceFile.LastModification.HasValue)
                SourceModificationTime = SourceFile.LastModification.Value.ToShortDateString() + " " +
                                         SourceFile.LastModification.Value.ToShortTimeString();

            if (TargetFile.LastModification.HasValue)
                TargetModificationTime = TargetFile.LastModification.Value.ToShortDateString() + " " +
                                         TargetFile.LastModification.Value.ToShortTimeString();
        }
    }
}
