/*
 * Adds a DalmeLio submenu to the Windows Explorer context menu for files, folders and folder
 * backgrounds, using SharpShell. Each action launches the DalmeLio executable with a command-line
 * verb and paths. CanShowMenu shows nothing unless that executable exists; otherwise it rebuilds
 * the menu strip for the current FolderPath and selection. Click handlers build arguments from
 * FolderPath or SelectedItemPaths and pass several selected paths through a temporary list file.
 * Any exception during a launch is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DalmeLio.ShellExtension.Properties;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;

namespace DalmeLio.ShellExtension
{
    /// <summary>
    /// The two associations make the shell offer this menu for selected files and folders, and for
    /// a right-click on an open folder's empty background.
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFilesAndFolders)]
    [COMServerAssociation(AssociationType.DirectoryBackground)]
    public class DalmelioShellExtension : SharpContextMenu
    {
        #region Private fields

        /// <summary>
        /// Holds the single top-level strip that UpdateMenu replaces on each showing.
        /// </summary>
        private ContextMenuStrip _menu = new ContextMenuStrip();
        /// <summary>
        /// Entries are lowercase with a leading dot, matching the lowercased output of
        /// Path.GetExtension in IsDocumentFile.
        /// </summary>
        private static readonly string[] DocumentExtensions = { ".doc", ".xls", ".ppt", ".docx", ".xlsx", ".pptx" };

        #endregion


        protected override bool CanShowMenu()
        {
            // When the client is not installed under local application data, the shell gets false
            // and no DalmeLio item appears.
            if (!File.Exists(GetAppPath())) return false;

            // Rebuilding here, before each showing, makes the items reflect the selection that was
            // just right-clicked.
            UpdateMenu();

            return true;
        }

        private void UpdateMenu()
        {
            _menu.Dispose();

            _menu = CreateMenu();
        }

        protected override ContextMenuStrip CreateMenu()
        {
            _menu.Items.Clear();


            var dalmelioMenu = new ToolStripMenuItem
            {
                Text = @"DalmeLio",
                Image = Resources.logo_icon
            };

            // A non-empty FolderPath means a folder background was clicked, so every action
            // targets that folder rather than selected items.
            if (!string.IsNullOrEmpty(FolderPath))
            {
                var openInDalmelioMenuItem = new ToolStripMenuItem
                {
                    Text = @"Open in DalmeLio"
                };
                openInDalmelioMenuItem.Click += OnOpenInDalmelio;

                dalmelioMenu.DropDownItems.Add(openInDalmelioMenuItem);

                var downloadHereMenuItem = new ToolStripMenuItem
                {
                    Text = @"Download here",
                    Image = Resources.download
                };
                downloadHereMenuItem.Click += OnDownloadHere;

                dalmelioMenu.DropDownItems.Add(downloadHereMenuItem);

                var cretaeDocumentMenuItem = new ToolStripMenuItem
                {
                    Text = @"Create document",
                    Image = Resources.create
                };
                cretaeDocumentMenuItem.Click += OnCreateDocument;

                dalmelioMenu.DropDownItems.Add(cretaeDocumentMenuItem);
            }
            else
            {
                // The document check runs first, so one selected document opens through
                // OnOpenDocumentInDalmelio. One folder opens through OnOpenInDalmelio. Any other file,
                // or a multiple selection, gets no Open item, only Quick Share and Upload.
                if (IsDocumentFile())
                {
                    var openInDalmelioMenuItem = new ToolStripMenuItem
                    {
                        Text = @"Open in DalmeLio"
                    };
                    openInDalmelioMenuItem.Click += OnOpenDocumentInDalmelio;

                    dalmelioMenu.DropDownItems.Add(openInDalmelioMenuItem);
                }
                else if (IsFolder())
                {
                    var openInDalmelioMenuItem = new ToolStripMenuItem
                    {
                        Text = @"Open in DalmeLio"
                    };
                    openInDalmelioMenuItem.Click += OnOpenInDalmelio;

                    dalmelioMenu.DropDownItems.Add(openInDalmelioMenuItem);
                }

                var quickShareMenuItem = new ToolStripMenuItem
                {
                    Text = @"Quick Share",
                    Image = Resources.share
                };
                quickShareMenuItem.Click += OnQuickShare;

                dalmelioMenu.DropDownItems.Add(quickShareMenuItem);

                var uploadMenuItem = new ToolStripMenuItem
                {
                    Text = @"Upload",
                    Image = Resources.upload
                };
                uploadMenuItem.Click += OnUpload;

                dalmelioMenu.DropDownItems.Add(uploadMenuItem);
            }

            _menu.Items.Clear();
            _menu.Items.Add(dalmelioMenu);

            return _menu;
        }

        #region Private helper methods

        private bool IsDocumentFile()
        {
            // Zero or several selected items never count as a document.
            if (SelectedItemPaths.Count() != 1)
                return false;

            if (!string.IsNullOrEmpty(FolderPath))
                return false;

            // For "C:\a\Report.DOCX" this gives ".DOCX", which lowercases to ".docx" and matches.
            // A name without an extension gives an empty string, which matches no entry.
            var extension = Path.GetExtension(SelectedItemPaths.ElementAtOrDefault(0));

            return DocumentExtensions.Any(c => extension?.ToLower() == c);
        }

        private bool IsFolder()
        {
            // True for a background click, or for exactly one selected path that is an existing
            // directory.
            return !string.IsNullOrEmpty(FolderPath) ||
                   (SelectedItemPaths.Count() == 1 && Directory.Exists(SelectedItemPaths.ElementAtOrDefault(0)));
        }

        /// <summary>
        ///     OnUpload event handler.
        /// </summary>
        private void OnUpload(object sender, EventArgs e)
        {
            try
            {
                // Several paths go through a temporary file with one path per line. A single path
                // is quoted inline. An empty selection launches nothing.
                if (SelectedItemPaths.Count() > 1)
                {
                    var fileListPath = WriteTempFileWithPaths();
                    RunWithParams($"upload --files-list \"{fileListPath}\"");
                }
                else if (SelectedItemPaths.Count() == 1)
                {
                    RunWithParams("upload --files \"" + SelectedItemPaths.First() + "\"");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void OnQuickShare(object sender, EventArgs e)
        {
            try
            {
                if (SelectedItemPaths.Count() > 1)
                {
                    var fileListPath = WriteTempFileWithPaths();
                    RunWithParams($"share --files-list \"{fileListPath}\"");
                }
                else if (SelectedItemPaths.Count() == 1)
                {
                    RunWithParams("share --files \"" + SelectedItemPaths.First() + "\"");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes every selected path on its own line to a new .txt file in the temp folder and
        /// returns that file's path for the --files-list argument.
        /// </summary>
        private string WriteTempFileWithPaths()
        {
            var tempFilePath = GetTempFilePathWithExtension(".txt");

            using (var streamWriter = new StreamWriter(tempFilePath))
            {
                foreach (var path in SelectedItemPaths)
                {
                    streamWriter.WriteLine(path);
                }
            }

            return tempFilePath;
        }

        /// <summary>
        ///     OnDownloadHere event handler.
        /// </summary>
        private void OnDownloadHere(object sender, EventArgs e)
        {
            try
            {
                // Counts the trailing backslashes as the length minus the trimmed length, then
                // appends that many again. For "C:\" one backslash is added, giving "C:\\" in
                // quotes. Under Windows argument parsing the closing quote then stays a quote
                // instead of being escaped. "C:\Docs" is passed unchanged.
                RunWithParams("download \"" + FolderPath + new string('\\', FolderPath.Length - FolderPath.TrimEnd('\\').Length) + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        ///     OnCreateDocument event handler.
        /// </summary>
        private void OnCreateDocument(object sender, EventArgs e)
        {
            try
            {
                // Uses the same trailing-backslash doubling as OnDownloadHere, but the verb is a
                // dashed option rather than a bare word.
                RunWithParams("--create-document \"" + FolderPath + new string('\\', FolderPath.Length - FolderPath.TrimEnd('\\').Length) + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        ///     OnOpenInDalmelio event handler.
        /// </summary>
        private void OnOpenInDalmelio(object sender, EventArgs e)
        {
            try
            {
                // Here ?? only replaces a null FolderPath. Without a background folder, the path
                // is the single selected directory, or null when the selection is not a folder.
                var path = FolderPath ?? (IsFolder() ? SelectedItemPaths.ElementAtOrDefault(0) : null);
                // The path is quoted only when it contains a space. "C:\My Docs" becomes browse
                // "C:\My Docs", and "C:\Docs" becomes browse C:\Docs. A null path leaves just
                // "browse ".
                if (path != null && path.Contains(' '))
                {
                    RunWithParams($"browse \"{path}\"");
                }
                else
                {
                    RunWithParams($"browse {path}");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        ///     OnOpenDocumentInDalmelio event handler.
        /// </summary>
        private void OnOpenDocumentInDalmelio(object sender, EventArgs e)
        {
            try
            {
                // Only the first selected path is sent. The menu offers this item only when
                // IsDocumentFile found exactly one selection.
                if (SelectedItemPaths.ElementAtOrDefault(0) != null)
                {
                    RunWithParams($"browse \"{SelectedItemPaths.ElementAtOrDefault(0)}\"");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void RunWithParams(string arguments)
        {
            // Any failure to start the process, such as a missing file, surfaces as an exception
            // in the calling handler's catch block.
            Process.Start(GetAppPath(), arguments);
        }

        /// <summary>
        /// The client is expected under the per-user local application data folder, for example
        /// ...\AppData\Local\DalmeLio\DalmeLio.exe.
        /// </summary>
        private string GetAppPath()
        {
            // Resolved on each call, so the existence check in CanShowMenu and every launch use
            // the same per-user location.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DalmeLio", "DalmeLio.exe");
        }

        private static string GetTempFilePathWithExtension(string extension)
        {
            var path = Path.GetTempPath();
            // A new GUID per call keeps list files from separate invocations from overwriting each
            // other. ChangeExtension appends ".txt" because the GUID string has no dot.
            var fileName = Path.ChangeExtension(Guid.NewGuid().ToString(), extension);
            return Path.Combine(path, fileName);
        }

        #endregion
    }
}
