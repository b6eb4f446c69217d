/*
 * Drives an image viewer window: it builds a list of supported image files, loads one at a time
 * from a local path or a URL, and handles wrap-around navigation, zoom, drag panning, rotation,
 * full screen, clipboard copy and save-to-disk. The constructor only starts the timer that hides
 * the navigation overlay; OnWindowLoaded must run before the mouse handlers and most commands,
 * because it takes the scroll viewer, image and view from the loaded window and hooks their
 * events. Loading a remote image sets the busy state, which blocks navigation and hiding the
 * overlay until the download completes or fails. The current index, busy flag and current bitmap
 * are shared by navigation, loading and the clipboard command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DalmeLio.Browser.Misc;
using DalmeLio.Core;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.Transfers;
using GalaSoft.MvvmLight;
using ImageViewer;
using NeatView.Controls;
using NeatView.Extent;
using NeatView.Misc;

internal sealed class ImageViewerViewModel : ViewModelBase, IKeyDownHandler {
	/// <summary>
	/// Fades out the navigation overlay after 2 seconds without mouse movement; OnMouseMove
	/// restarts it.
	/// </summary>
	private readonly System.Windows.Threading.DispatcherTimer _HideNavigationTimer = new System.Windows.Threading.DispatcherTimer ();
	private readonly ImageViewer.App _App;

	/// <summary>
	/// Applied as the image's LayoutTransform in OnWindowLoaded, so scaling changes the image's
	/// laid-out size and therefore the scroll viewer's scrollable extent.
	/// </summary>
	private readonly ScaleTransform ImageScaleTransform = new ScaleTransform ();
	private Viewer _View;

	/// <summary>
	/// Scroll offsets recorded when a drag starts; the drag handler adds the cursor travel to them.
	/// </summary>
	private double _PointToContentX = 1;
	private double _PointToContentY = 1;
	private bool _NavigationVisible = true;
	private FileEntryBase _CurrentImage;
	private Image _Image;
	/// <summary>
	/// Set to -1 when the opened file is not in the file list, which disables the next and previous
	/// commands.
	/// </summary>
	private int _CurrentIndex;
	private bool _Busy;
	private bool _FullScreenMode;
	private bool _MousePressedOnButton;
	private Point _CapturePoint;
	private CustomScrollViewer _ScrollViewer;
	private string _ErrorMessage;
	private int _Angle;

	private BitmapImage _CurrentBitmapImage;
	private ITransferService _TransferService;
	private ISettingsService _SettingsService;

	public ITransferService TransferService {
		get => this._TransferService;
		set => this._TransferService = value;
	}

	public ISettingsService SettingsService {
		get => this._SettingsService;
		set => this._SettingsService = value;
	}

	/// <summary>
	/// Both axes are always set to the same value, so reading only ScaleX is enough.
	/// </summary>
	public double Scale {
		get => this.ImageScaleTransform.ScaleX;
		set {
			this.ImageScaleTransform.ScaleX = value;
			this.ImageScaleTransform.ScaleY = value;

			this.RaisePropertyChanged (() => this.Scale);
		}
	}

	public bool IsFullScreenMode {
		get => this._FullScreenMode;
		set {
			this._FullScreenMode = value;
			this.RaisePropertyChanged (() => this.IsFullScreenMode);
		}
	}

	/// <summary>
	/// Each read builds a new command instance around the same handler.
	/// </summary>
	public ICommand LoadedCommand => new DelegateCommand<RoutedEventArgs> (this.OnWindowLoaded);

	public ICommand LoadNextPictureCommand => new DelegateCommand (this.LoadNextPicture, this.CanCommandBeExecuted);

	public ICommand LoadPreviousPictureCommand => new DelegateCommand (this.LoadPreviousPicture, this.CanCommandBeExecuted);

	public ICommand CloseCommand => new DelegateCommand (this.OnClose);

	public ICommand ZoomInCommand => new DelegateCommand (this.OnZoomIn);

	public ICommand ZoomOutCommand => new DelegateCommand (this.OnZoomOut);

	public ICommand ResetZoomingCommand => new DelegateCommand (this.OnResetZooming);

	public ICommand RotateCommand => new DelegateCommand (this.OnRotate);

	public ICommand CopyToClipboardCommand => new DelegateCommand<Button> (this.OnCopyToClipboard);

	public ICommand SaveLocallyCommand => new DelegateCommand (this.OnSaveLocally);

	public ICommand ToggleFullscreenCommand => new DelegateCommand (this.OnToggleFullscreen);

	public ICommand CloseOrExitFullScreenCommand => new DelegateCommand (this.OnCloseOrExitFullScreen);

	/// <summary>
	/// Rebuilt on every read, so each opening of the menu gets fresh items.
	/// </summary>
	public ContextMenu ContextMenu => this.CreateContextMenu ();

	private ContextMenu CreateContextMenu () {
        var menu = new ContextMenu {
            Items = {
                MenuItemFactory.Create (Loc.Get ("Zoom in"), this.ZoomInCommand, FlatIcon.Get ("MagnifyIcon", this._View)),
                MenuItemFactory.Create (Loc.Get ("Zoom out"), this.ZoomOutCommand, FlatIcon.Get ("MinifyIcon", this._View)),
                MenuItemFactory.Create (Loc.Get ("Fullscreen"), this.ToggleFullscreenCommand, FlatIcon.Get ("CollapseIcon")),
                MenuItemFactory.Create (Loc.Get ("Rotate"), this.RotateCommand, FlatIcon.Get ("RotateIcon", this._View)),
                MenuItemFactory.CreateSeparator(),
                MenuItemFactory.Create (Loc.Get ("Copy to clipboard"), this.CopyToClipboardCommand, FlatIcon.Get ("ClipboardCopyIcon", this._View)),
                MenuItemFactory.Create (Loc.Get ("Save locally..."), this.SaveLocallyCommand, FlatIcon.Get ("DownloadIcon")),
            }
        };

		return menu;
	}

	public FileEntryBase CurrentImage {
		get => this._CurrentImage;
		private set {
			this._CurrentImage = value;
			this.RaisePropertyChanged (() => this.CurrentImage);
		}
	}

	public bool IsBusy {
		get => this._Busy;
		set {
			this._Busy = value;
			this.RaisePropertyChanged (() => this.IsBusy);
		}
	}

	public string ErrorMessage {
		get => this._ErrorMessage;
		set {
			// Skips the change notification when the message is unchanged, for example when
			// navigation clears an already empty message.
			if (value == this._ErrorMessage) {
				return;
			}

			this._ErrorMessage = value;
			this.RaisePropertyChanged ("ErrorMessage");
		}
	}

	public ImageViewerViewModel (ImageViewer.App app, Viewer view) {
		this._App = app;
		this._View = view;

		this._HideNavigationTimer.Interval = TimeSpan.Parse ("0:0:2");
		// Does nothing while an image is downloading or once the overlay is already hidden;
		// otherwise it fades the overlay's opacity to 0 over half a second.
		this._HideNavigationTimer.Tick += (sender, e) => {
			if (this.IsBusy) {
				return;
			}

			if (this._NavigationVisible == false) {
				return;
			}

			this._View.InfoGrid.BeginAnimation (UIElement.OpacityProperty, new DoubleAnimation (0, new Duration (TimeSpan.Parse ("0:0:0.5"))));
			this._NavigationVisible = false;
		};

		this._HideNavigationTimer.Start ();
	}

	private void OnMouseMove (object sender, System.Windows.Input.MouseEventArgs e) {
		// Reset the timer, show the navigation
		if (this._NavigationVisible == false) {
			GuiUtils.Invoke (this.OnShowNavigation, true);
			this._NavigationVisible = true;
		}

		// Stopping and starting again makes the 2-second countdown begin from this move.
		this._HideNavigationTimer.Stop ();
		this._HideNavigationTimer.Start ();
	}

	/// <summary>
	/// Zooms around the cursor: the point under the cursor is taken in image coordinates, the view
	/// is scrolled to the origin and laid out, and that point is translated back into scroll viewer
	/// coordinates. With offsets at zero this gives its position in the content, so subtracting the
	/// cursor's viewer position yields the offset that puts the same point back under the cursor;
	/// for example, content position 300 with the cursor at 100 scrolls to 200.
	/// </summary>
	private void OnScrollViewerOnMouseWheel (object sender, MouseWheelEventArgs e) {
		this.OnZoom (e.Delta);
		var screenPoint = e.GetPosition (this._Image);
		var scrollViewerPoint = e.GetPosition (this._ScrollViewer);

		this.OnMoveImage (0, 0);
		this._ScrollViewer.UpdateLayout ();

		var delta = this._Image.TranslatePoint (screenPoint, this._ScrollViewer) - scrollViewerPoint;
		this.OnMoveImage (delta.X, delta.Y);

		this._ScrollViewer.UpdateLayout ();
		e.Handled = true;
	}

	private void OnShowNavigation () {
		this._View.InfoGrid.BeginAnimation (UIElement.OpacityProperty, new DoubleAnimation (1, new Duration (TimeSpan.Parse ("0:0:0.2"))));
	}

	private string GetImageUrl (FileEntryBase image) {
		// Local
		if (image.AccountId == 1000) {
			return image.ID;
		}
		// The tick count makes each request URL distinct, so a remote image is fetched again
		// rather than reused from a cache.
		return this._App.BaseUrl + "/file/" + image.Name.UpperCaseUrlEncode () + $"?nocache={DateTime.Now.Ticks}";
	}

	private void OnScrollViewerOnPreviewLeftMouseUp (object sender, MouseButtonEventArgs e) {
		this._Image.ReleaseMouseCapture ();
		this._Image.Cursor = null;
	}

	/// <summary>
	/// Capturing the mouse keeps move events coming while dragging outside the image; the start
	/// point and the current offsets anchor the drag.
	/// </summary>
	private void OnLeftMouseDown (object sender, MouseButtonEventArgs e) {
		this._Image.CaptureMouse ();
		this._CapturePoint = e.GetPosition (this._ScrollViewer);
		this._PointToContentY = this._ScrollViewer.VerticalOffset;
		this._PointToContentX = this._ScrollViewer.HorizontalOffset;

		this._Image.Cursor = System.Windows.Input.Cursors.SizeAll;
	}

	private void OnMoveImage (object sender, System.Windows.Input.MouseEventArgs e) {
		if (this._Image.IsMouseCaptured) {
			// The offset is the start offset plus the distance moved back toward the start point.
			// Dragging 50 px down from offset 120 gives 70, so the content follows the cursor.
			double verticalOffset = this._PointToContentY + (this._CapturePoint.Y - e.GetPosition (this._ScrollViewer).Y);
			this._ScrollViewer.ScrollToVerticalOffset (verticalOffset);

			// Move by X
			verticalOffset = this._PointToContentX + (this._CapturePoint.X - e.GetPosition (this._ScrollViewer).X);
			this._ScrollViewer.ScrollToHorizontalOffset (verticalOffset);
		}
	}

	private void BuildImageList () {
		// When the viewer was opened from recent files, the existing list is kept as it is.
		if (this._App.CalledFromRecentFiles) {
			return;
		}

		this._App.Files.Clear ();
		
		foreach (var file in this._App.Browser.Content.Items) {
			if (file.IsDirectory) {
				continue;
			}

			// A null extension is treated as empty; only files whose extension the bitmap check
			// accepts go into the list.
			if (!BitmapImageCheck.IsExtensionSupported (file.FileExtension ?? string.Empty)) {
				continue; // Not supported
			}

			this._App.Files.Add (file.Model);
		}
	}

	/// <summary>
	/// Resets rotation and any previous source before loading. Local files are decoded at EndInit,
	/// while remote ones finish asynchronously through the download events. The zoom is reset at
	/// the end, except when EndInit throws.
	/// </summary>
	private void LoadImage (FileEntryBase image) {
		this._Image.Source = null;
		this._Angle = 0;
		this._ScrollViewer.LayoutTransform = null;


		this._CurrentBitmapImage = new BitmapImage ();
		this._CurrentBitmapImage.BeginInit ();

		var uri = new Uri (this.GetImageUrl (image), UriKind.Absolute);

		if (uri.IsFile) {
			// OnLoad reads the whole file into memory at EndInit and IgnoreImageCache forces a
			// fresh decode, so a file that changed on disk is read again.
			this._CurrentBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
			this._CurrentBitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
		}

		this._CurrentBitmapImage.UriSource = uri;
		// Decode errors after EndInit are reported through this event rather than the catch below.
		this._CurrentBitmapImage.DecodeFailed += OnFailedLoadingImage;
		try {
			this._CurrentBitmapImage.EndInit ();
		} catch (Exception) {
			this._CurrentBitmapImage = null;
			this.ErrorMessage = Loc.Get ("Error while opening the image...");
			return;
		}

		if (uri.IsFile) {
			// File was previously downloaded
			// Just set the source, this will unblock the UI
			this._Image.Source = this._CurrentBitmapImage;
			this.OnImageLoaded ();

			GC.Collect ();
			GC.WaitForPendingFinalizers ();
		} else {
			// File must be downloaded, set busy state
			this._CurrentBitmapImage.DownloadFailed += this.OnFailedDownloadingImage;
			// The event overload taking sender and args calls the sizing logic and then clears the
			// busy state set on the next line.
			this._CurrentBitmapImage.DownloadCompleted += this.OnImageLoaded;

			this.IsBusy = true;
			this._Image.Source = this._CurrentBitmapImage;
		}

		this.OnResetZooming ();
	}

	private void OnClose () {
		// Leaves full screen on the main window before closing, so the window is not left in that
		// mode.
		this.OnShowChrome (false);
		this._App.Close ();

		GC.Collect ();
		GC.WaitForPendingFinalizers ();
		
		this._HideNavigationTimer.Stop ();
	}

	/// <summary>
	/// Hooks the view's parts, then builds the list and loads the selected file. The
	/// click-outside-to-close handlers are attached only after a 500 ms delay, so clicks in the
	/// first half second after opening cannot close the viewer.
	/// </summary>
	private async void OnWindowLoaded (RoutedEventArgs obj) {
		this._View = (Viewer) obj.Source;
		this._View.Focus ();

		this._ScrollViewer = this._View.ContentScroller;
		this._ScrollViewer.RenderSizeChanged += this.OnWindowOnSizeChanged;

		this._View.RootGrid.PreviewMouseMove += this.OnMouseMove;

		this._View.RootGrid.PreviewMouseWheel += this.OnScrollViewerOnMouseWheel;

		this._Image = this._View.ImageView;
		this._Image.LayoutTransform = this.ImageScaleTransform;

		// Capture image drag
		this._Image.MouseLeftButtonDown += this.OnLeftMouseDown;
		this._Image.PreviewMouseLeftButtonUp += this.OnScrollViewerOnPreviewLeftMouseUp;
		this._Image.PreviewMouseMove += this.OnMoveImage;

		var selectedFile = this._App.File;
		this.BuildImageList ();

		// IndexOf returns -1 when the selected file is not in the list; see the current index
		// field.
		this._CurrentIndex = this._App.Files.IndexOf (selectedFile);
		this.CurrentImage = selectedFile;

		this.LoadImage (this.CurrentImage);

		await Task.Delay (500);

		this._ScrollViewer.PreviewMouseLeftButtonDown += this.OnScrollViewerOnPreviewLeftMouseDown;
		this._ScrollViewer.PreviewMouseLeftButtonUp += this.OnScrollViewerOnMouseDown;

		this._View.Focusable = true;
		this._View.Focus ();
	}

	bool CanCommandBeExecuted () {
		return this._CurrentIndex != -1;
	}

	private void LoadNextPicture () {
		// The error is cleared even if the busy check then blocks navigation.
		this.ErrorMessage = null;

		if (this._Busy) {
			return;
		}

		this._CurrentIndex++;

		// Wraps around: with 5 files, index 4 becomes 5 and is reset to 0.
		if (this._CurrentIndex >= this._App.Files.Count) {
			this._CurrentIndex = 0;
		}

		this.CurrentImage = this._App.Files [this._CurrentIndex];
		this.LoadImage (this.CurrentImage);
	}

	private void LoadPreviousPicture () {
		this.ErrorMessage = null;

		if (this._Busy) {
			return;
		}

		this._CurrentIndex--;
		// Wraps the other way: index 0 becomes -1 and is set to the last index, Count - 1.
		if (this._CurrentIndex < 0) {
			this._CurrentIndex = this._App.Files.Count - 1;
		}

		this.CurrentImage = this._App.Files [this._CurrentIndex];
		this.LoadImage (this.CurrentImage);
	}

	private void OnResetZooming () {
		this.Scale = 1;
	}

	private void OnZoomIn () {
		this.OnZoom (1);
		this.OnCenterImage ();
	}

	private void OnZoomOut () {
		this.OnZoom (-1);
		this.OnCenterImage ();
	}

	/// <summary>
	/// Only the sign of delta matters, so a mouse-wheel delta such as 120 zooms in by one step.
	/// Each step multiplies or divides by 1.2, clamped to 0.2 to 5: 4.5 gives 5.4, clamped to 5;
	/// 0.22 gives about 0.183, raised to 0.2.
	/// </summary>
	private void OnZoom (int delta) {
		if (delta > 0) {
			this.Scale = this.Scale * 1.2 > 5 ? 5 : this.Scale * 1.2;
		} else {
			this.Scale = (this.Scale / 1.2) < 0.2 ? 0.2 : this.Scale / 1.2;
		}
	}

	/// <summary>
	/// Records whether the press landed on the image, so a drag that starts on the image and is
	/// released outside it does not count as a click outside.
	/// </summary>
	private void OnScrollViewerOnPreviewLeftMouseDown (object s, MouseButtonEventArgs e) {
		this._MousePressedOnButton = VisualTreeHelper.HitTest (this._Image, e.GetPosition (this._Image)) != null;
	}

	private void OnScrollViewerOnMouseDown (object s, MouseButtonEventArgs e) {
		// Closes only when both the release and the press were outside the image.
		if (VisualTreeHelper.HitTest (this._Image, e.GetPosition (this._Image)) == null && !this._MousePressedOnButton) {
			this.OnClose ();
		}
	}

	private void OnShowChrome (bool showInFullscreenMode) {
		this.IsFullScreenMode = showInFullscreenMode;

		// Pushes the flag to the main window's attached full-screen property, which the window
		// chrome reads.
		Application.Current.MainWindow.SetValue (CustomChromeWindow.IsFullScreenModeProperty, this.IsFullScreenMode);
	}

	private void OnImageLoaded () {
		// After a failed load there is no source, so there is nothing to size.
		var image = this._Image.Source as BitmapSource;
		if (image == null) {
			return;
		}
		var renderSize = this._ScrollViewer.RenderSize;

		// Fits a large image to the viewport with a 20 px margin and keeps a smaller one at its
		// pixel size. With an 800 px high viewport, a 1200 px high image gets MaxHeight 780 and a
		// 600 px one keeps 600. The scale transform is applied on top of this size.
		this._Image.MaxHeight = renderSize.Height < image.PixelHeight ? renderSize.Height - 20 : image.PixelHeight;
		this._Image.MaxWidth = renderSize.Width < image.PixelWidth ? renderSize.Width - 20 : image.PixelWidth;
	}

	private void OnMoveImage (double x, double y) {
		this._ScrollViewer.ScrollToHorizontalOffset (x);
		this._ScrollViewer.ScrollToVerticalOffset (y);
	}

	private void OnCenterImage () {
		// Layout is updated first so the scrollable size reflects the new scale before centering
		// on half of it.
		this._ScrollViewer.UpdateLayout ();
		this.OnMoveImage (this._ScrollViewer.ScrollableWidth / 2, this._ScrollViewer.ScrollableHeight / 2);
	}

	private void OnCloseOrExitFullScreen () {
		if (this.IsFullScreenMode) {
			this.OnShowChrome (false);
		} else {
			this.OnClose ();
		}
	}

	/// <summary>
	/// The angle grows by 90 on each call and is reset to 0 by LoadImage. The rotation is applied
	/// to the whole scroll viewer as a layout transform, so the scrolling area rotates with the
	/// image.
	/// </summary>
	private void OnRotate () {
		this._Angle += 90;
		var rotateTransform = new RotateTransform (this._Angle);
		this._ScrollViewer.RenderTransformOrigin = new Point (0.5, 0.5);
		this._ScrollViewer.LayoutTransform = rotateTransform;
	}

	/// <summary>
	/// Does nothing while no bitmap is loaded; a failed clipboard write returns quietly. When a
	/// button is passed, its icon switches to a check mark for one second.
	/// </summary>
	private async void OnCopyToClipboard (Button button) {
		if (this._CurrentBitmapImage is not null) {
			try {
				ClipboardImageWriter.SetImage (this._CurrentBitmapImage);
			}
			catch (Exception) {
				return;
			}

			if (button is not null) {
				await button.TemporarilyChangeIconAsync ("ClipboardCheckIcon", "ClipboardCopyIcon", millisecondsInterval: 1_000);
			}
		}
	}

	public void OnKeyDown (object sender, KeyEventArgs e) {
		if (e.Key == Key.Left) {
			this.LoadPreviousPictureCommand.Execute (null);
		} else if (e.Key == Key.Right) {
			this.LoadNextPictureCommand.Execute (null);
		} else if (e.Key == Key.Add) {
			this.ZoomInCommand.Execute (null);
		} else if (e.Key == Key.Subtract) {
			this.ZoomOutCommand.Execute (null);
		} else if (e.Key == Key.F11) {
			this.ToggleFullscreenCommand.Execute (null);
		} else if ((e.Key == Key.C) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)) {
			this.CopyToClipboardCommand.Execute (null);
		} else if ((e.Key == Key.S) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)) {
			if (this.SaveLocallyCommand.CanExecute (null)) {
				this.SaveLocallyCommand.Execute (null);
			}

		} else if (e.Key == Key.Escape) {
			// Escape first leaves full screen; it closes the viewer only when it is not in full
			// screen.
			this.CloseOrExitFullScreenCommand.Execute (null);
		}
	}

	/// <summary>
	/// If the user picks a different file name, a clone carrying the new name is transferred, so
	/// the current image keeps its name. The chosen folder becomes a Unix-style path and is
	/// resolved to an item on the local account as the transfer target. After a finished transfer,
	/// Explorer is opened only when the transfer settings ask for it.
	/// </summary>
	private async void OnSaveLocally () {
		string localFolder = string.Empty;
		var image = this.CurrentImage;

		var saveFileDialog = new Microsoft.Win32.SaveFileDialog () {
			Title = Loc.Get ("Save as"),
			FileName = this.CurrentImage.Name,
			InitialDirectory = System.Environment.GetFolderPath (Environment.SpecialFolder.Desktop)
		};

		if (saveFileDialog.ShowDialog () == true) {
			localFolder = Path.GetDirectoryName (saveFileDialog.FileName);
			var fileName = Path.GetFileName (saveFileDialog.FileName);
			if (fileName != image.Name) {
				var copy = image.JsonClone ();
				copy.Name = fileName;

				image = copy;
			}

			var hostDestination = AccountsProvider.Instance.LocalAccount;
			string unixPath = CommonHelper.ConvertWindowsPathToUnixPath (localFolder);
			FileEntryBase item = ConnectionManagerProvider.GetConnectionManager (hostDestination).GetItemByPath (unixPath, true);
			var files = new List<FileEntryBase> { image };

			var transferState = await this.TransferService.StartNew (files, item, false);
			if (transferState == TransferState.Finished && this.SettingsService.GetSettings<SettingsTransfers> ().OpenWindowsExplorerOnTransferToLocalPc)
				if (files.Count == 1) {
					Process.Start ("explorer.exe", "/select, \"" + System.IO.Path.Combine (localFolder, image.Name) + "\"");
				} else {
					Process.Start ("explorer.exe", "\"" + localFolder + "\"");
				}
		}
	}

	private void OnWindowOnSizeChanged (SizeChangedInfo obj) {
		// Recomputes the maximum image size for the new viewport.
		this.OnImageLoaded ();
	}

	private void OnFailedDownloadingImage (object sender, ExceptionEventArgs e) {
		this.ErrorMessage = Loc.Get ("Failed to download content...");
		// Clearing busy lets navigation work again after a failed download.
		this.IsBusy = false;
	}

	private void OnImageLoaded (object sender, EventArgs e) {
		this.OnImageLoaded ();
		this.IsBusy = false;
	}

	private void OnFailedLoadingImage (object sender, ExceptionEventArgs e) {
		// The check matches the exception text exactly as written, so any other wording only sets
		// the message below.
		if (e.ErrorException.Message.Contains ("Not enough memory resources are available to complete this operation.")) {
			// WPF issue, try to free memory
			GC.Collect ();
		}

		this.ErrorMessage = Loc.Get ("Error while opening the image...");
	}

	private void OnToggleFullscreen () {
		// Toggles between the two states; passing false also exits full screen on the main window.
		this.OnShowChrome (!this.IsFullScreenMode);
	}
}
