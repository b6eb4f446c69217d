/*
 * Saves the annotated screenshot as a PNG in a new temporary folder and passes that file to
 * LocalFileUpload, which asks for a target folder and starts the transfer. Any failure along the
 * way is logged and shown as an error on the page's own overlay.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Misc;
using DalmeLio.Transfers.Services;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;

namespace DalmeLio.Dialogs.ViewModels
{
    public partial class ScreenshotPageViewModel
    {
        public ITransferService TransferService { get; set; }

        /// <summary>
        /// Writes the annotated image as a PNG into a temporary folder (as the quick share does) and
        /// uploads that file into a folder the user picks.
        /// </summary>
        private async void Upload()
        {
            try
            {
                // Each upload gets its own random folder, so two saves within the same second do
                // not share one file name.
                string folder = Path.Combine(Path.GetTempPath(), CommonHelper.RandomString(10));
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, string.Format("DalmeLio_Screenshot_{0:yyyy-MM-dd_hh-mm-ss-tt}.png", DateTime.Now));
                // The using block closes the stream before the upload starts, so the file is
                // complete when it is read.
                using (FileStream fileStream = new FileStream(file, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(RenderCompositeImage()));
                    encoder.Save(fileStream);
                }

                await LocalFileUpload.UploadAsync(file, BrowserViewModel, TransferService, base.Dialog.subDialogOverlay);
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Could not upload the screenshot.");
                await base.Dialog.subDialogOverlay.ShowDialog(DialogsUtil.Error(null, "Screenshot_Upload", "Screenshot_UploadFailed"));
            }
        }
    }
}
