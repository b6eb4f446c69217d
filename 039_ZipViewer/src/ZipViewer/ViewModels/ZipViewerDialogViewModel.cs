/*
 * Reads an archive's structure from its storage and opens a browser over it. OnLoaded starts Show,
 * which displays a busy dialog. A worker task then gets a download URL, looks up the size if
 * unknown, downloads only the end of the file and parses it. Any failure closes the busy dialog
 * and shows an error, and a missing result closes the app. On success, the parsed tree becomes
 * FileEntry nodes under one random account id and is shown in a ZipBrowserViewModel. Closing this
 * dialog closes that browser first, then the app.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DynamicMemoryFile;
using DalmeLio.Apps;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using NeatView.Misc;
using NeatView.ViewModels;
using ZipViewer.Misc;
using ZipViewer.Views;

namespace ZipViewer.ViewModels
{
    public class ZipViewerDialogViewModel : DialogViewModel<ZipViewerDialog>
    {
        private readonly App startApp;

        /// <summary>
        /// Stays null until parsing succeeds, which is why OnClosing checks it.
        /// </summary>
        private ZipBrowserViewModel browser;

        public ZipViewerDialogViewModel(App app)
        {
            startApp = app;
        }

        public override string Title => Loc.Get(Localization.Viewingfile, startApp.File?.Name);

        public override object Icon => new Image { Source = new BitmapImage(new Uri(Constants.IconPath)) };

        protected override ICommand EscCommand => CancelCommand;
        public ICommand CancelCommand => new DelegateCommand(() => { CloseDialog(true); }, null);

        protected override Task OnLoaded()
        {
            // Show is not awaited, so loading returns at once while the archive is read.
            Show();
            return Task.CompletedTask;
        }

        private async Task Show()
        {
            ZipEntry  entry = null;
            var busyBox = new BusyDialogViewModel(Loc.Get(Localization.ReadingArchiveStructure));
            try
            {
                // The busy dialog is started without awaiting it, so the work below runs while it
                // is on screen.
                var task = Dialog.go.ShowDialog(busyBox);
                var innerTask = Task.Run(async () =>
                {
                    var transferApi = TransferApiProvider.GetTransferApi(startApp.SourceStorage);
                    var tf = new DalmeLio.Transfers.TransferFile(startApp.File);
                    tf.DownloadUrl = await transferApi.GetDownloadUri(tf);
                    // A size of zero or less counts as unknown and is asked from the transfer API.
                    if (startApp.File.Size <= 0)
                        startApp.File.Size = await transferApi.GetFileSize(tf);
                    if (startApp.File?.Size <= 0)
                        throw new InvalidOperationException(Localization.FileSizeIsRequired);
                    // Only the tail of the file is fetched, which needs ranged downloads.
                    if (!transferApi.SupportsChunkedDownload)
                        throw new NotSupportedException(Localization.ChunkedDownloadOfCentralDirectoryIsNotSupported);
                    var cdInitialBytes = ZipUtils.CalculateBytesToRead(tf.Size);
                    // The read is five times CalculateBytesToRead, capped at the file size. If
                    // that gives 300 for a 1,000-byte file, 1,500 is capped to 1,000, and the read
                    // starts at offset 0.
                    var cdBytesToRead = (int)Math.Min(tf.Size, cdInitialBytes * 5);
                    var cdStream = await transferApi.GetDownloadStream(tf, tf.Size - cdBytesToRead, cdBytesToRead);
                    return ZipParser.ParseZipStructure(cdStream, tf.Size, tf.Name);
                    
                });
                entry = await innerTask;
                await busyBox.Close();
            }
            catch (Exception e)
            {
                // The busy dialog is closed on the error path too, before the error is shown.
                await busyBox.Close();
                await Dialog.go.ShowDialog(NeatView.Misc.DialogsUtil.ErrorV2(e, Localization.ErrorHandlingArchive, Localization.Error));
            }
            // Entry stays null after any exception, and then the app is closed.
            if (entry == null)
            {
                startApp.Close();
                return;
            }
            // The same number serves as the account ID and as every converted entry's AccountId.
            var random = CommonHelper.RandomInt(100000);
            var account = new Account
            {
                ID = random,
                Root = ConvertZipEntryToFileEntry(entry, random)
            };
            var rootFolder = new ZipItemViewModel(account.Root, account);
            browser = new ZipBrowserViewModel(rootFolder, account, startApp).BuildUp();
            Dialog.gn.ShowStaticDialog(browser);
        }

        /// <summary>
        /// Recursive copy of the whole tree. Size is the uncompressed size, and ID is the bare
        /// entry name rather than the full path.
        /// </summary>
        private FileEntry ConvertZipEntryToFileEntry(ZipEntry entry, int accountId)
        {
            return new FileEntry
            {
                IsDirectory = entry.IsDirectory,
                Name = entry.Name,
                Size = entry.UncompressedSize,
                Type = entry.IsDirectory ? StorageEntryType.Folder : StorageEntryType.File,
                FullName = entry.FullPath,
                AccountId = accountId,
                DownloadUrl = string.Empty,
                ID = entry.Name,
                Children = entry.Children.Select(e => ConvertZipEntryToFileEntry(e, accountId)).ToList()
            };
        }

        protected override async Task OnClosing(CancelEventArgs args)
        {
            // The browser exists only if parsing succeeded, so it is closed only then; the app is
            // closed in every case.
            if (browser != null)
                await browser.CloseDialog(true);
            startApp.Close();
        }
    }
}
