// Replacement for Microsoft.WindowsAPICodePack's CommonOpenFileDialog (not served here): only the
// members DalmeLio calls. It hands on to WPF's OpenFolderDialog / OpenFileDialog.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog : IDisposable
    {
        private readonly List<string> _fileNames = new List<string>();

        public CommonOpenFileDialog()
        {
        }

        public CommonOpenFileDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public bool EnsurePathExists { get; set; }

        /// <summary>
        /// The (first) chosen file or folder.
        /// </summary>
        public string FileName => _fileNames.FirstOrDefault();

        public IEnumerable<string> FileNames => _fileNames;

        public CommonFileDialogResult ShowDialog()
        {
            _fileNames.Clear();
            bool? result;
            if (IsFolderPicker)
            {
                // EnsurePathExists is not passed to the folder dialog, though the Code Pack
                // applies it to folder picking too.
                var dialog = new Microsoft.Win32.OpenFolderDialog
                {
                    Title = Title,
                    Multiselect = Multiselect,
                    InitialDirectory = InitialDirectory
                };
                result = dialog.ShowDialog();
                if (result == true)
                    _fileNames.AddRange(dialog.FolderNames);
            }
            else
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = Title,
                    Multiselect = Multiselect,
                    InitialDirectory = InitialDirectory,
                    CheckPathExists = EnsurePathExists
                };
                result = dialog.ShowDialog();
                if (result == true)
                    _fileNames.AddRange(dialog.FileNames);
            }
            return result == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
        }
    }
}
