/*
 * Draws a QR code for the given URL when the dialog loads, and falls back to closing the dialog
 * with true if generation throws. The QRCoder bitmap is encoded to PNG in memory and decoded into
 * a WPF BitmapImage that the view can display.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalmeLio.Dialogs.Views;
using NeatView.ViewModels;
using QRCoder;

namespace DalmeLio.Dialogs.ViewModels
{
    public class QrCodeDialogViewModel : DialogViewModel<QrCodeDialog>
    {
        private readonly string url;

        public QrCodeDialogViewModel(string url)
        {
            this.url = url;
        }

        protected override Task OnLoaded()
        {
            try
            {
                // Uses error-correction level Q, and GetGraphic(20) renders 20 pixels per module.
                // All four disposable objects are released once the image has been converted.
                using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
                using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q))
                using (QRCode qrCode = new QRCode(qrCodeData))
                using (System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(20))
                {
                    Dialog.qrCodeImage.Source = ConvertBitmapToBitmapImage(qrCodeImage);
                }
            }
            catch (Exception)
            {
                CloseDialog(true);
            }

            return base.OnLoaded();
        }

        private System.Windows.Media.Imaging.BitmapImage ConvertBitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                // The stream is rewound so the decoder reads the PNG from its start, not from the
                // end where Save left it.
                memoryStream.Position = 0;

                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad decodes the whole image during EndInit. That lets the using block dispose
                // the stream while the returned image stays usable.
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }
    }
}
