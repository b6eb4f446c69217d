/*
 * Lets the user name a pasted bitmap and saves it as a PNG inside a new randomly named folder
 * under the system temp directory. On success the path is stored in ResultFilePath and the dialog
 * closes with true. Enter triggers the upload and Esc cancels. Failures are logged and shown in a
 * sub-dialog overlay, and the dialog stays open.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Views;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;
using DalmeLio.Core.Localization;

namespace DalmeLio.Dialogs.ViewModels
{
    public class PasteImageDialogViewModel : DialogViewModel<PasteImageDialog>
    {
        private static readonly char[] InvalidPathChars = Path.GetInvalidFileNameChars();

        private string fileName;
        private readonly BitmapSource image;
        private string resultFilePath;

        public PasteImageDialogViewModel(BitmapSource image)
        {
            this.image = image;
            // The default name comes from the local time, in a format that uses only digits,
            // hyphens, an underscore and a space.
            this.fileName = $"Image {DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
        }

        public override string Title => Loc.Get("PasteImage");

        public override object Icon => NeatView.Controls.FlatIcon.Get("flat-icon-image");

        protected override ICommand EscCommand => CancelCommand;

        protected override ICommand EnterCommand => UploadCommand;

        protected override bool IsFocused() => Dialog.IsKeyboardFocusWithin;

        protected override Task OnLoaded()
        {
            // Selecting the default name first means that typing replaces it instead of appending
            // to it.
            this.Dialog.inputTextBox.SelectAll();
            this.Dialog.inputTextBox.Focus();
            return base.OnLoaded();
        }

        public BitmapSource Image => image;

        public string Dimensions => $"{Image.PixelWidth} x {Image.PixelHeight} pixels";

        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                RaisePropertyChanged(() => FileName);
                // enable/disable upload button
                GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
            }
        }

        public string ResultFilePath
        {
            get => resultFilePath;
            private set => resultFilePath = value;
        }

        public ICommand UploadCommand => new DelegateCommand(UploadAsync, CanUpload);

        public ICommand CancelCommand => new DelegateCommand(CancelAsync);

        /// <summary>
        /// The upload command stays disabled while busy or while the name is blank. The FileName
        /// setter asks WPF to requery this.
        /// </summary>
        private bool CanUpload() => !IsBusy && !string.IsNullOrWhiteSpace(FileName);

        private void UploadAsync()
        {
            try
            {
                // The name the user typed is cleaned before it becomes part of a file path.
                string name = GetImageName(FileName);
                // A 10-character random folder per upload keeps two images with the same name from
                // overwriting each other.
                string tempDir = Path.Combine(Path.GetTempPath(), CommonHelper.RandomString(10));
                Directory.CreateDirectory(tempDir);
                string path = Path.Combine(tempDir, name + ".png");
                using (FileStream file = new FileStream(path, FileMode.Create))
                {
                    PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(Image));
                    pngEncoder.Save(file);
                }
                // The path is set before closing so a caller reading it after the dialog returns
                // true gets the saved file.
                ResultFilePath = path;
                CloseDialog(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to upload clipboard image");
                Dialog.subDialogOverlay.ShowDialog(DialogsUtil.ErrorV2(ex, "Clipboard image transfer failed", "The pasted image could not be saved."), false);
            }
        }

        /// <summary>
        /// Removes every character that is invalid in a file name, then trims. For example, "a/b "
        /// becomes "ab". If nothing is left, as with null or "  :?*  ", it falls back to "Image".
        /// </summary>
        private static string GetImageName(string name)
        {
            string result = new string((name ?? string.Empty).Where(letter => !InvalidPathChars.Contains(letter)).ToArray()).Trim();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            return "Image";
        }

        private void CancelAsync()
        {
            CloseDialog(false);
        }
    }
}
