/*
 * Backs a screenshot annotation dialog. The constructor builds a palette of colors and three
 * stroke-thickness choices, selects the first color and the middle thickness, and then loads the
 * image file at the given path into BitmapSource. The selection setters raise change notifications
 * and pass the new bitmap or drawing tool to the dialog view, which holds the drawing surface and
 * the undo and redo history. Copy, save and quick share all flatten the dialog's canvas grid into
 * a bitmap at device resolution through RenderCompositeImage, then place it on the clipboard or
 * encode it as PNG. When the dialog closes, the file at the given path is deleted and any error
 * from that is ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Views;
using NeatView.Controls;
using NeatView.Extent;
using NeatView.Misc;
using NeatView.ViewModels;
using MenuItem = NeatView.Misc.MenuItem;

namespace DalmeLio.Dialogs.ViewModels
{
    public partial class ScreenshotPageViewModel : DialogViewModel<ScreenshotPageDialog>
    {
        /// <summary>
        /// Path of the image shown in the editor. It is read once by LoadScreenshot and deleted in
        /// OnClosing.
        /// </summary>
        private readonly string _screenshotFilePath;

        /// <summary>
        /// Backing field for BitmapSource. It holds the image decoded from _screenshotFilePath.
        /// </summary>
        private BitmapSource _screenshot;

        /// <summary>
        /// Backing field for SelectedTool. All six Is...Selected flags are computed from this one
        /// field.
        /// </summary>
        private DrawingTool _selectedTool;

        private Color _selectedColor;

        /// <summary>
        /// The initial 4.0 equals the Medium option's value, and the constructor then selects
        /// Medium explicitly.
        /// </summary>
        private double _thickness = 4.0;

        private DrawingThicknessLevel _selectedThicknessLevel = DrawingThicknessLevel.Medium;

        /// <summary>
        /// Palette shown to the user. After SetColor runs, exactly one swatch has IsSelected set.
        /// </summary>
        private readonly ObservableCollection<ColorSwatchViewModel> _colorSwatches;

        private readonly ObservableCollection<ThicknessOptionViewModel> _thicknessOptions;

        public ScreenshotPageViewModel(string originalFilePath)
        {
            _screenshotFilePath = originalFilePath;
            // Each swatch receives a localization key for its name and SetColor as a delegate.
            _colorSwatches = new ObservableCollection<ColorSwatchViewModel>
            {
                new ColorSwatchViewModel(Color.FromRgb(0xE5, 0x39, 0x35), "ScreenshotPage_ColorSwatch_Red", SetColor),
                new ColorSwatchViewModel(Color.FromRgb(0xF5, 0x9E, 0x0B), "ScreenshotPage_ColorSwatch_Orange", SetColor),
                new ColorSwatchViewModel(Color.FromRgb(0xFA, 0xCC, 0x15), "ScreenshotPage_ColorSwatch_Yellow", SetColor),
                new ColorSwatchViewModel(Color.FromRgb(0x22, 0xC5, 0x5E), "ScreenshotPage_ColorSwatch_Green", SetColor),
                new ColorSwatchViewModel(Color.FromRgb(0x3B, 0x82, 0xF6), "ScreenshotPage_ColorSwatch_Blue", SetColor),
                new ColorSwatchViewModel(Colors.White, "ScreenshotPage_ColorSwatch_White", SetColor)
            };
            // Each option carries a level, a stroke value and a second number, plus
            // SetThicknessOption as its delegate. The index of Medium (1) is what the constructor
            // selects.
            _thicknessOptions = new ObservableCollection<ThicknessOptionViewModel>
            {
                new ThicknessOptionViewModel(DrawingThicknessLevel.Small, 2d, 5d, SetThicknessOption),
                new ThicknessOptionViewModel(DrawingThicknessLevel.Medium, 4d, 9d, SetThicknessOption),
                new ThicknessOptionViewModel(DrawingThicknessLevel.Large, 7.0, 13.0, SetThicknessOption)
            };
            // Both collections must be filled before these calls, because SetColor and
            // SetThicknessOption loop over them. If Dialog is still null at this point, their
            // Dialog?. calls do nothing.
            SetColor(ColorSwatches[0]);
            SetThicknessOption(ThicknessOptions[1]);
            // Runs last. Assigning BitmapSource inside it also passes the image to the dialog when
            // one is attached.
            LoadScreenshot();
        }

        public override string Title => Loc.Get("Screenshot_Title");

        public override object Icon => FlatIcon.Get("fa-camera");

        public ISettingsService SettingService { get; set; }

        /// <summary>
        /// May stay null; every logging call uses Logger?. so a missing logger just skips the
        /// warning.
        /// </summary>
        public ILogger<ScreenshotPageViewModel> Logger { get; set; }

        public IBrowserViewModelService BrowserViewModel { get; set; }

        /// <summary>
        /// Assigning a different image raises the change notification and hands the bitmap to the
        /// dialog's editor. Assigning an equal value returns early and does neither.
        /// </summary>
        public BitmapSource BitmapSource
        {
            get
            {
                return _screenshot;
            }
            private set
            {
                if (object.Equals(value, _screenshot))
                {
                    return;
                }
                _screenshot = value;
                RaisePropertyChanged("BitmapSource");
                Dialog?.SetBitmap(value);
            }
        }

        public ObservableCollection<ColorSwatchViewModel> ColorSwatches => _colorSwatches;

        public ObservableCollection<ThicknessOptionViewModel> ThicknessOptions => _thicknessOptions;

        public Color SelectedColor
        {
            get
            {
                return _selectedColor;
            }
            private set
            {
                if (_selectedColor == value)
                {
                    return;
                }
                _selectedColor = value;
                RaisePropertyChanged("SelectedColor");
            }
        }

        public double SelectedThicknessValue
        {
            get
            {
                return _thickness;
            }
            private set
            {
                // Values within 0.001 count as equal, so floating-point noise raises no redundant
                // notification.
                if (Math.Abs(_thickness - value) < 0.001)
                {
                    return;
                }
                _thickness = value;
                RaisePropertyChanged("SelectedThicknessValue");
            }
        }

        public DrawingThicknessLevel SelectedThicknessLevel
        {
            get
            {
                return _selectedThicknessLevel;
            }
            private set
            {
                if (_selectedThicknessLevel == value)
                {
                    return;
                }
                _selectedThicknessLevel = value;
                RaisePropertyChanged("SelectedThicknessLevel");
            }
        }

        public DrawingTool SelectedTool
        {
            get
            {
                return _selectedTool;
            }
            // One change here raises notifications for SelectedTool and all six derived flags,
            // because each flag reads _selectedTool. The dialog is then told which tool is active.
            set
            {
                if (_selectedTool == value)
                {
                    return;
                }
                _selectedTool = value;
                RaisePropertyChanged("SelectedTool");
                RaisePropertyChanged("IsTextSelected");
                RaisePropertyChanged("IsRectangleSelected");
                RaisePropertyChanged("IsArrowSelected");
                RaisePropertyChanged("IsFreehandSelected");
                RaisePropertyChanged("IsBlurSelected");
                RaisePropertyChanged("IsHighlightSelected");
                Dialog?.SetDrawingTool(value);
            }
        }

        public bool IsHighlightSelected
        {
            get
            {
                return _selectedTool == DrawingTool.Highlight;
            }
            // The flags act as a radio group. Setting one true selects its tool, and setting one
            // false always resets to None, even if another tool is active. For example,
            // IsBlurSelected = false while Arrow is active clears Arrow.
            set
            {
                SelectedTool = (value ? DrawingTool.Highlight : DrawingTool.None);
            }
        }

        public bool IsRectangleSelected
        {
            get
            {
                return _selectedTool == DrawingTool.Rectangle;
            }
            set
            {
                SelectedTool = (value ? DrawingTool.Rectangle : DrawingTool.None);
            }
        }

        public bool IsArrowSelected
        {
            get
            {
                return _selectedTool == DrawingTool.Arrow;
            }
            set
            {
                SelectedTool = (value ? DrawingTool.Arrow : DrawingTool.None);
            }
        }

        public bool IsFreehandSelected
        {
            get
            {
                return _selectedTool == DrawingTool.Freehand;
            }
            set
            {
                SelectedTool = (value ? DrawingTool.Freehand : DrawingTool.None);
            }
        }

        public bool IsBlurSelected
        {
            get
            {
                return _selectedTool == DrawingTool.Blur;
            }
            set
            {
                SelectedTool = (value ? DrawingTool.Blur : DrawingTool.None);
            }
        }

        public bool IsTextSelected
        {
            get
            {
                return _selectedTool == DrawingTool.Text;
            }
            set
            {
                SelectedTool = (value ? DrawingTool.Text : DrawingTool.None);
            }
        }

        /// <summary>
        /// The command receives the clicked Button so its icon can be changed after a successful
        /// copy.
        /// </summary>
        public ICommand CopyCommand => new DelegateCommand<Button>(CopyToClipboard);

        public ICommand SaveCommand => new DelegateCommand(Save);

        public ICommand UploadCommand => new DelegateCommand(Upload);

        public ICommand QuickShareCommand => new DelegateCommand(ShowQuickShareDialog);

        /// <summary>
        /// Availability comes from the dialog's history. Without a dialog, CanUndo and CanRedo both
        /// report false.
        /// </summary>
        public ICommand UndoCommand => new DelegateCommand(Undo, CanUndo);

        public ICommand RedoCommand => new DelegateCommand(Redo, CanRedo);

        public ICommand TakeScreenshotAgainCommand => new DelegateCommand(TakeScreenshotAgain);

        /// <summary>
        /// The list is rebuilt on each read. The labels join localized text with suffixes taken
        /// from Loc, such as the shortcut text for undo and redo.
        /// </summary>
        public List<MenuItem> ContextMenuItems => new List<MenuItem>
        {
            MenuItemFactory.Create(Loc.Get("Screenshot_Copy") + Loc.Clipboard, CopyCommand, FlatIcon.Get("fa-clone"), Dialog?.copyButton),
            MenuItemFactory.Create(Loc.Get("Screenshot_Save") + Loc.DotAndSave, SaveCommand, FlatIcon.Get("fa-save")),
            MenuItemFactory.Create(Loc.Get("Share_QuickShare") + " & " + Loc.Get("Share_Copy"), QuickShareCommand, FlatIcon.Get("fa-share-alt")),
            MenuItemFactory.Create(Loc.Get("Screenshot_Upload"), UploadCommand, FlatIcon.Get("fa-cloud-upload-alt")),
            MenuItemFactory.CreateSeparator(),
            MenuItemFactory.Create(Loc.Get("Screenshot_Undo") + Loc.CtrlZ, UndoCommand, FlatIcon.Get("fa-undo")),
            MenuItemFactory.Create(Loc.Get("Screenshot_Redo") + Loc.CtrlY, RedoCommand, FlatIcon.Get("fa-redo"))
        };

        /// <summary>
        /// Null is ignored. Every swatch is cleared before the chosen one is flagged, so only one
        /// shows as selected. SelectedColor is then updated and FinishEditing is called on the
        /// dialog, if there is one.
        /// </summary>
        private void SetColor(ColorSwatchViewModel swatch)
        {
            if (swatch == null)
            {
                return;
            }
            foreach (ColorSwatchViewModel colorSwatch in ColorSwatches)
            {
                colorSwatch.IsSelected = false;
            }
            swatch.IsSelected = true;
            SelectedColor = swatch.Color;
            Dialog?.FinishEditing();
        }

        /// <summary>
        /// Same pattern as SetColor: ignore null, clear all flags, flag the choice, and copy its
        /// value and level into the selected properties before calling FinishEditing.
        /// </summary>
        private void SetThicknessOption(ThicknessOptionViewModel option)
        {
            if (option == null)
            {
                return;
            }
            foreach (ThicknessOptionViewModel thicknessOption in ThicknessOptions)
            {
                thicknessOption.IsSelected = false;
            }
            option.IsSelected = true;
            SelectedThicknessValue = option.Value;
            SelectedThicknessLevel = option.Level;
            Dialog?.FinishEditing();
        }

        /// <summary>
        /// Wraps around the palette. With 6 swatches, index 5 and delta +1 gives (5+1+6)%6 = 0, and
        /// index 0 and delta -1 gives (0-1+6)%6 = 5. Adding Count keeps the sum non-negative for
        /// any delta down to -Count. If nothing is selected, index 0 is used as the start.
        /// </summary>
        public void CycleColor(int delta)
        {
            int index = ColorSwatches.ToList().FindIndex(s => s.IsSelected);
            if (index < 0)
            {
                index = 0;
            }
            index = (index + delta + ColorSwatches.Count) % ColorSwatches.Count;
            SetColor(ColorSwatches[index]);
        }

        /// <summary>
        /// Clamps instead of wrapping. From Large (index 2), delta +1 gives min(2, 3) = 2, so it
        /// stays Large. From Small, delta -1 gives max(0, -1) = 0.
        /// </summary>
        public void CycleThickness(int delta)
        {
            int index = ThicknessOptions.ToList().FindIndex(s => s.IsSelected);
            if (index < 0)
            {
                index = 0;
            }
            index = Math.Max(0, Math.Min(ThicknessOptions.Count - 1, index + delta));
            SetThicknessOption(ThicknessOptions[index]);
        }

        /// <summary>
        /// Any error from deleting the image file is swallowed so that closing always continues to
        /// the base handler.
        /// </summary>
        protected override Task OnClosing(CancelEventArgs args)
        {
            try
            {
                File.Delete(_screenshotFilePath);
            }
            catch (Exception)
            {
            }
            return base.OnClosing(args);
        }

        private void LoadScreenshot()
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(_screenshotFilePath, UriKind.RelativeOrAbsolute);
            // OnLoad decodes the whole file during EndInit, so the bitmap does not keep the file
            // open. That is what lets OnClosing delete it.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            BitmapSource = bitmapImage;
        }

        /// <summary>
        /// RefreshEditor runs first so the canvas shows the latest edits. The scale is the device
        /// factor M11, which falls back to 1.0 when the grid is not in a presentation source. For
        /// example, at 1.5 an 800x600 grid renders to 1200x900 pixels at 144 DPI. Sizes are
        /// truncated by the int casts.
        /// </summary>
        private BitmapSource RenderCompositeImage()
        {
            base.Dialog.RefreshEditor();
            double scale = 1.0;
            PresentationSource presentationSource = PresentationSource.FromVisual(base.Dialog.canvasGrid);
            if (((presentationSource != null) ? presentationSource.CompositionTarget : null) != null)
            {
                scale = presentationSource.CompositionTarget.TransformToDevice.M11;
            }
            int pixelWidth = (int)(base.Dialog.canvasGrid.ActualWidth * scale);
            int pixelHeight = (int)(base.Dialog.canvasGrid.ActualHeight * scale);
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 96.0 * scale, 96.0 * scale, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(base.Dialog.canvasGrid);
            return renderTargetBitmap;
        }

        private void Save()
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Title = Loc.Get("Screenshot_DialogTitle"),
                    Filter = "PNG image|*.png",
                    FileName = string.Format("DalmeLio_Screenshot_{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };
                bool? dialogResult = saveFileDialog.ShowDialog();
                // ShowDialog returns bool?, and both null and false mean the user cancelled, so
                // nothing is written.
                if (!dialogResult.GetValueOrDefault())
                {
                    return;
                }
                string fileName = saveFileDialog.FileName;
                // FileMode.Create overwrites an existing file of the same name. After writing,
                // Explorer is opened with the new file selected.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
                {
                    PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                    BitmapSource source = RenderCompositeImage();
                    pngBitmapEncoder.Frames.Add(BitmapFrame.Create(source));
                    pngBitmapEncoder.Save(fileStream);
                }
                Process.Start("explorer.exe", "/select,\"" + fileName + "\"");
            }
            catch (Exception)
            {
                base.Dialog.subDialogOverlay.ShowDialog(DialogsUtil.Error(null, "Screenshot_Share", "Screenshot_SaveFailed"));
            }
        }

        /// <summary>
        /// This is async void, so the try block catches errors from rendering, the clipboard and
        /// the icon change alike. Each error is logged and shown as a copy-failed message.
        /// </summary>
        private async void CopyToClipboard(Button btn)
        {
            try
            {
                ClipboardImageWriter.SetImage(RenderCompositeImage());
                base.Dialog?.RefreshFocusBorder();
                await btn.TemporarilyChangeIconAsync("fa-check");
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Could not place the screenshot on the clipboard.");
                base.Dialog.subDialogOverlay.ShowDialog(DialogsUtil.Error(null, "Screenshot_Share", "Screenshot_Share_CopyFailed"));
            }
        }

        private void TakeScreenshotAgain()
        {
            // Closing is started on the UI thread and not awaited. The capture program is then
            // launched from the directory of the entry assembly, or the executing assembly when
            // there is no entry assembly.
            GuiUtils.Invoke(delegate
            {
                _ = CloseDialog(false);
            });
            string directoryName = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            // If the directory cannot be determined, nothing is launched.
            if (directoryName != null)
            {
                Process.Start(Path.Combine(directoryName, "DalmeLioScreenshot.exe"));
            }
        }

        /// <summary>
        /// The undo and redo history lives in the dialog; these methods only forward to it.
        /// </summary>
        private void Undo()
        {
            base.Dialog.Undo();
        }

        private void Redo()
        {
            base.Dialog.Redo();
        }

        private bool CanUndo()
        {
            return base.Dialog?.CanUndo() ?? false;
        }

        private bool CanRedo()
        {
            return base.Dialog?.CanRedo() ?? false;
        }

        private async void ShowQuickShareDialog()
        {
            try
            {
                // A random subfolder per share keeps files with the same timestamped name from
                // colliding. Neither the folder nor the file is removed here.
                string folder = Path.Combine(Path.GetTempPath(), CommonHelper.RandomString(10));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                string file = Path.Combine(folder, string.Format("DalmeLio_Screenshot_{0:yyyy-MM-dd_hh-mm-ss-tt}.png", DateTime.Now));
                // The composite is rendered at the moment of sharing, so it includes every
                // annotation made so far.
                using (FileStream fileStream = new FileStream(file, FileMode.Create))
                {
                    PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
                    BitmapSource source = RenderCompositeImage();
                    pngBitmapEncoder.Frames.Add(BitmapFrame.Create(source));
                    pngBitmapEncoder.Save(fileStream);
                }
                // The share view model receives only this one file path. It goes through
                // ContainerExtensions.BuildUp before being shown as a titled sub-dialog.
                QuickShareDialogViewModel vm = ContainerExtensions.BuildUp<QuickShareDialogViewModel>(new QuickShareDialogViewModel(new List<string> { file }));
                await base.Dialog.subDialogOverlay.ShowDialog(vm.AsTitleDialog(true));
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Could not prepare the screenshot for sharing.");
                base.Dialog?.subDialogOverlay.ShowDialog(DialogsUtil.Error(null, "Screenshot_Share", "Screenshot_SaveFailed"));
            }
        }
    }
}
