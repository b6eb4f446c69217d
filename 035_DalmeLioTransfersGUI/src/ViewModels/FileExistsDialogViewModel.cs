/*
 * Asks what to do when a transferred file's name already exists at the destination. The user can
 * skip, replace, or open a side-by-side comparison whose answer is turned into the same skip or
 * replace result. The caller reads SelectedAction and ApplyForAll after the dialog closes.
 */
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.GUI.Views;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Transfers.GUI.ViewModels
{
    public class FileExistsDialogViewModel : DialogViewModel<FileExistsDialog>
    {
        /// <summary>
        /// Holds the enum's default value until Skip or Replace runs, so the caller gets that
        /// default if the dialog is dismissed another way.
        /// </summary>
        private FileExistsAction _selectedAction;
        /// <summary>
        /// Only stored for the caller to read; nothing in this class acts on it.
        /// </summary>
        private bool _applyForAll;
        private readonly FileEntryBase _sourceFile;
        private readonly FileEntryBase _targetFile;

        public FileExistsDialogViewModel(FileEntryBase sourceFile, FileEntryBase targetFile)
        {
            _sourceFile = sourceFile;
            _targetFile = targetFile;
        }

        /// <summary>
        /// Uses the name of NewFile, which is the target entry passed to the constructor.
        /// </summary>
        public string Header
        {
            get { return Loc.Get("FileWithThisNameExists", NewFile.Name); }
        }

        public ICommand SkipCommand
        {
            get { return new DelegateCommand(OnSkip); }
        }

        public ICommand CompareCommand
        {
            get { return new DelegateCommand(OnCompare); }
        }

        public ICommand ReplaceCommand
        {
            get { return new DelegateCommand(OnReplace); }
        }

        public FileExistsAction SelectedAction
        {
            get { return _selectedAction; }
            private set { _selectedAction = value; }
        }

        public bool ApplyForAll
        {
            get { return _applyForAll; }
            set { _applyForAll = value; }
        }

        /// <summary>
        /// Returns the constructor's source entry; NewFile returns the target, and both are passed
        /// in that order to the compare dialog.
        /// </summary>
        private FileEntryBase ExistingFile
        {
            get { return _sourceFile; }
        }

        private FileEntryBase NewFile
        {
            get { return _targetFile; }
        }

        private void OnSkip()
        {
            SelectedAction = FileExistsAction.Skip;
            CloseDialog(true);
        }

        /// <summary>
        /// Waits for the compare dialog on the same overlay. If it closes with neither flag set,
        /// this dialog stays open and SelectedAction is unchanged.
        /// </summary>
        private async void OnCompare()
        {
            var vm = new FilesCompareDialogViewModel(ExistingFile, NewFile);
            await Dialog.Overlay.ShowDialog(vm);

            if (vm.IsSkip)
            {
                OnSkip();
            }
            else if (vm.IsOverwrite)
            {
                OnReplace();
            }
        }

        private void OnReplace()
        {
            SelectedAction = FileExistsAction.Overwrite;
            CloseDialog(true);
        }
    }
}
