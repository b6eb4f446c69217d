/*
 * Asks the user whether to work with a file or a folder. Each command stores the choice in IsFile
 * and closes the dialog with a positive result, so callers read IsFile after the dialog returns.
 */
using System.Windows.Input;
using DalmeLio.Dialogs.Views;
using NeatView.ViewModels;
using NeatView.Misc;

namespace DalmeLio.Dialogs.ViewModels
{
    public class FileOrFolderAskDialogViewModel : DialogViewModel<FileOrFolderAskDialog>
    {
        public bool IsFile { get; private set; }
        public ICommand SelectFileCommand => new DelegateCommand(SelectFile);
        public ICommand SelectFolderCommand => new DelegateCommand(SelectFolder);

        private void SelectFile()
        {
            IsFile = true;
            CloseDialog(true);
        }

        private void SelectFolder()
        {
            IsFile = false;
            CloseDialog(true);
        }
    }
}
