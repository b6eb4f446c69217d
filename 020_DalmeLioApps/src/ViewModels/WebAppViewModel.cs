using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using CefSharp;
using CefSharp.Wpf;

using DalmeLio.Apps.Controls;
using DalmeLio.Apps.Views;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.GUI;

using GalaSoft.MvvmLight;

using Microsoft.Extensions.Logging;

using NeatView.Controls;
using NeatView.Extent;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Apps.ViewModels;

/// <summary>
/// Hosts an editable <see cref="WebApp"/> in a full-window dialog.
/// Low-level browser mechanics (navigation events, cookie flush,
/// console routing, downloads) are handled here because they are
/// the same for every Office app and file manager.
/// Subclasses add app-specific logic (title tracking, message
/// handling, JS object registration).
/// </summary>
public class WebAppViewModel : DialogViewModel
{
	protected readonly WebApp App;

	private bool isFileModified;
	private string url;
	private bool showSignInNotice;
	private bool signInNoticeDismissed;
	private string lastLanguage;
	private readonly object icon;

	private static readonly string[] SignInPagePatterns = {
		"login", "auth", "accounts.google",
	};

	protected WebAppViewModel( WebApp app )
	{
		App = app;
		// Starts busy so the overlay shows until the browser reports that loading finished, or a
		// load error or setup failure clears it.
		IsBusy = true;
		icon = CreateFileIcon( app );
	}

	/// <summary>
	/// Creates the icon for an <see cref="App"/>, either from
	/// <see cref="FlatIcon"/> or <see cref="WebApp.GetImage"/>.
	/// </summary>
	public static object CreateFileIcon( WebApp app )
	{
		// Extension is upper-cased without its dot, so "report.docx" becomes "DOCX" before the
		// alias lookup; a file without an extension skips straight to the app image.
		string extension = app.File?.Extension?.TrimStart( '.' ).ToUpper();

		try
		{
			// Map the file extension to its icon alias.
			if ( extension != null )
			{
				// An alias replaces the extension only when one exists; otherwise the extension
				// itself names the icon.
				if ( IconAliases.Aliases.TryGetValue( extension, out string _i ) )
					extension = _i;

				// Try to create and return a FlatIcon.
				FlatIcon icon = FlatIcon.Get( "https://icons.example/app-icons/catalog/" + extension );
				// A FlatIcon without a visual counts as not found and falls through to the app
				// image.
				if ( icon?.Visual != null )
					return icon;
			}
		}
		catch ( Exception e )
		{
			// Any failure while building the icon falls back to the same app image as the no-match
			// case, so the dialog always gets an icon.
			return new Image() { Source = app.GetImage() };
		}

		// Return a default image for all other file types.
		return new Image() { Source = app.GetImage() };
	}

	public string Uri => App.Url;

	public bool IsFileModified
	{
		get => isFileModified;
		protected set
		{
			isFileModified = value;
			// Title carries the "*" prefix, so it has to be refreshed together with the flag.
			RaisePropertyChanged( () => Title );
			RaisePropertyChanged( () => IsFileModified );

			// The main window title is updated as well as the dialog's own title.
			Application.Current.UpdateWindowTitle();
		}
	}

	/// <summary>
	/// True when the app's file lives on its own cloud. The app
	/// runs in that cloud's SourceStorage container.
	/// </summary>
	public bool IsSourceStorageMatchesHostStorage
	{
		// Reference equality: two equal but distinct storage objects count as different.
		get => ReferenceEquals( App.HostStorage, App.SourceStorage );
	}

	/// <summary>
	/// Current browser address.
	/// Drives the secure-page indicator around the address bar.
	/// </summary>
	public string Address
	{
		get => url;
		private set
		{
			url = value;
			RaisePropertyChanged( () => Address );
			RaisePropertyChanged( () => IsSecure );
			// Every address change re-evaluates the sign-in hint, because the hint depends on the
			// current URL.
			UpdateSignInNoticeVisibility();
		}
	}

	/// <summary>
	/// True when the current browser address uses HTTPS.
	/// </summary>
	public bool IsSecure
	{
		// A null address counts as not secure.
		get => url?.StartsWith( "https://", StringComparison.OrdinalIgnoreCase ) ?? false;
	}

	/// <summary>
	/// True while the read-only sign-in hint is visible above the browser.
	/// </summary>
	public bool ShowSignInNotice
	{
		get => showSignInNotice;
		private set
		{
			// The guard avoids raising PropertyChanged on every navigation when visibility stays
			// the same.
			if ( showSignInNotice == value )
				return;

			showSignInNotice = value;
			RaisePropertyChanged( () => ShowSignInNotice );
		}
	}

	/// <summary>
	/// Wording for the temporary sign-in hint, naming the host
	/// storage or, failing that, the app.
	/// </summary>
	public string SignInNoticeText
	{
		get => Loc.Get( "OfficeOnlineSignInNotice", ( App as CloudWebApp )?.HostStorageName ?? App.DisplayName );
	}

	/// <summary>
	/// Dismisses the temporary sign-in hint.
	/// </summary>
	public ICommand DismissSignInNoticeCommand
	{
		get => new DelegateCommand( () =>
			{
				// Once dismissed, the hint stays hidden for the life of this view model, even on
				// later sign-in pages.
				signInNoticeDismissed = true;
				ShowSignInNotice = false;
			} );
	}

	private void UpdateSignInNoticeVisibility()
	{
		// The hint is only for cloud apps opened read-only, and only while the address contains
		// one of the sign-in patterns, matched case-insensitively anywhere in the URL.
		if ( !signInNoticeDismissed &&
			 ( App as CloudWebApp )?.ResolvedOpenMode == DocEditOpenMode.ReadOnly )
		{
			ShowSignInNotice = url != null &&
			                   SignInPagePatterns.Any( p => url.IndexOf( p, StringComparison.OrdinalIgnoreCase ) >= 0 );
		}
		else
			ShowSignInNotice = false;
	}

	/// <summary>
	/// Command handler for the save button in <see cref="WebApp"/>.
	/// </summary>
	public ICommand SaveCommand
	{
		// Save and refresh are disabled while the page is still loading.
		get => new DelegateCommand( () => OnSave(),
			() => !IsBusy );
	}

	/// <summary>
	/// Command handler for the refresh button in <see cref="WebApp"/>.
	/// </summary>
	public ICommand RefreshCommand
	{
		get => new DelegateCommand( () => OnRefresh(),
			() => !IsBusy );
	}

	/// <summary>
	/// Command handler for the open externally button in
	/// <see cref="WebApp"/>.
	/// Opens the current URL in the user's default browser.
	/// </summary>
	public ICommand OpenExternallyCommand
	{
		get => new DelegateCommand( () => OpenUrlExternally(),
			() => !string.IsNullOrEmpty( Address ) );
	}

	/// <summary>
	/// Opens <see cref="Address"/> in the user's default browser.
	/// </summary>
	private void OpenUrlExternally()
	{
		if ( string.IsNullOrEmpty( Address ) )
			return;

		// UseShellExecute hands the URL to the default browser; failures such as no registered
		// handler are swallowed.
		CommonHelper.IgnoreExceptions( () => Process.Start( new ProcessStartInfo( Address ) { UseShellExecute = true } ) );
	}

	/// <summary>
	/// Retrieves or sets the <see cref="ChromiumWebBrowser"/>.
	/// </summary>
	public ChromiumWebBrowser WebBrowser { get; private set; }

	/// <summary>
	/// Gets the last modification time of the browser window. Can
	/// be used to only send evoke save requests once after a specific
	/// period of time.
	/// </summary>
	protected DateTime LastModification { get; private set; }

	/// <summary>
	/// Sets the <see cref="LastModification"/>.
	/// </summary>
	private void UpdateModification( DateTime time )
	{
		LastModification = time;
	}
	/// <summary>
	/// The logger used by <see cref="WebApp"/>s.
	/// </summary>
	public ILogger<WebAppViewModel> Logger { get; set; }

	// --------------------------------
	// DialogViewModel/Implementation.
	// --------------------------------

	/// <inheritdoc />
	public override object Icon
	{
		get => icon;
	}

	/// <summary>
	/// Gets the <see cref="ImageSource"/> from <see cref="App"/>.
	/// </summary>
	public ImageSource AppImageSource => App.GetImage();

	/// <summary>
	/// Gets the <see cref="WebApp.DisplayName"/>.
	/// </summary>
	public string AppName => App.DisplayName;
	/// <inheritdoc />
	public override Type DialogControl => typeof( DalmeLio.Apps.Controls.WebApp );
	/// <summary>
	/// Example: a modified "a.docx" shows as "*a.docx".
	/// </summary>
	public override string Title => IsFileModified ? "*" + App.File.Name
		: App.File.Name;

	protected void TrackLanguage()
	{
		lastLanguage = Loc.Current.CurrentLanguage;
		// The subscription is removed in OnClosing; a subclass that never calls this method still
		// unsubscribes harmlessly there.
		Loc.Current.PropertyChanged += OnLocPropertyChanged;
	}

	private void OnLocPropertyChanged( object sender, PropertyChangedEventArgs e )
	{
		// Only a switch of the current language or a reload of its texts ("Item[]") can change
		// CurrentLanguage; other property changes are ignored.
		if ( e.PropertyName != nameof( ILocalizationService.CurrentLanguage ) &&
		     e.PropertyName != "Item[]" )
			return;

		string language = Loc.Current.CurrentLanguage;
		if ( language == lastLanguage )
			return;

		// The new language is recorded even when the reload is skipped, so a later unrelated
		// notification does not trigger a reload for a language that is already stale.
		lastLanguage = language;

		// Only reload without unsaved changes - reloading would
		// discard the edited state of the document.
		if ( !IsFileModified )
			OnLanguageChanged();
	}

	/// <summary>
	/// Reloads the browser for the current language/platform.
	/// Subclasses can customize by overriding this method.
	/// Called after the language had changed.
	/// </summary>
	protected virtual void OnLanguageChanged()
	{
		// ignoreCache makes the reload fetch fresh resources in the new language instead of cached
		// ones.
		ReloadWebBrowser( ignoreCache: true );
	}

	// --------------------------------
	// Default event handling.
	// --------------------------------

	protected override async Task OnClosing( System.ComponentModel.CancelEventArgs args )
	{
		if ( IsFileModified )
		{
			var dlg = new UnsavedChangesDialogViewModel( App, LastModification );
			await App.Dialog.ShowDialog( dlg );

			// Any result other than Save or Discard, such as closing the prompt, cancels the close
			// and leaves the browser alive.
			switch ( dlg.Result )
			{
			case UnsavedChangesDialogViewModel.Choice.Save:
				// The close proceeds even if saving reports failure.
				await OnSave();
				break;
			case UnsavedChangesDialogViewModel.Choice.Discard:
				break;
			default:
				args.Cancel = true;
				return;
			}
		}

		// Cleanup runs only after the user agreed to close; the language handler is detached first
		// so a language change cannot reload a browser that is being disposed.
		Loc.Current.PropertyChanged -= OnLocPropertyChanged;
		CommonHelper.IgnoreExceptions( DisposeWebBrowser );
		App.OnClose();
	}

	/// <summary>
	/// Asks the user whether to discard unsaved changes if
	/// <see cref="IsFileModified"/> is true. Returns false when
	/// the user cancels - callers should abort their action.
	/// </summary>
	protected async Task<bool> ConfirmDiscardUnsavedChanges()
	{
		if ( !IsFileModified )
			return true;

		var dlg = new TextMessageDialogViewModel(
			Loc.Get( "SaveChangesBeforeContinue" ),
			MessageBoxButton.YesNo, MessageBoxImage.Exclamation );

		await App.Dialog.ShowDialog( dlg );
		// Only Yes lets the caller continue; No and a closed prompt both abort.
		return dlg.Result == MessageBoxResult.Yes;
	}

	// --------------------------------
	// User event handlers.
	// --------------------------------

	/// <summary>
	/// Called when the document was modified.
	/// Updates the <see cref="Title"/> of the window.
	/// </summary>
	public void RaiseFileModified()
	{
		if ( !IsFileModified )
			IsFileModified = true;

		// The timestamp is refreshed on every edit, while the flag only raises notifications on
		// its first change.
		UpdateModification( DateTime.Now );
	}

	/// <summary>
	/// Occurs when the web browser performs a KeyDown event.
	/// </summary>
	public event KeyEventHandler WebBrowserKeyDown
	{
		add
		{
			// Handlers added before the browser exists are dropped rather than queued.
			if ( WebBrowser != null )
				WebBrowser.KeyDown += value;
		}
		remove
		{
			if ( WebBrowser != null )
				WebBrowser.KeyDown -= value;
		}
	}

	/// <summary>
	/// Save the document.
	/// </summary>
	protected virtual async Task OnSave()
	{
		// The modified flag is cleared only when the app reports a successful save, so a failed
		// save keeps the close prompt.
		if ( await App.SaveChanges() )
			IsFileModified = false;
	}

	// --------------------------------
	// WebApp implementation.
	// --------------------------------

	/// <summary>
	/// Handles changes to the web browser address. Only used
	/// for storing the browser address - does not load data.
	/// </summary>
	private void OnWebBrowserAddressChanged( object sender, DependencyPropertyChangedEventArgs e )
	{
		Address = e.NewValue?.ToString();
	}

	/// <summary>
	/// Allows subclasses to set the clipboard service or other
	/// JS objects after the browser was created.
	/// </summary>
	protected virtual void OnSetWebBrowser()
	{
	}

	/// <summary>
	/// Handles FrameLoadEnd of the browser.
	/// </summary>
	/// <param name="url">Loaded URL.</param>
	protected virtual void OnWebBrowserFrameLoadEnd( string url )
	{
	}

	/// <summary>
	/// Gets called when the browser completed loading a page.
	/// </summary>
	private void OnWebBrowserLoadingStateChanged( object sender, LoadingStateChangedEventArgs e )
	{
		// Hide the overlay as soon as the rendering engine has
		// finished loading the final page.
		if ( !e.IsLoading )
			IsBusy = false;
	}

	/// <summary>
	/// WebBrowser FrameLoadEnd.  Executed when the browser finishes loading a frame/iframe
	/// The <see cref="FrameLoadEndEventArgs.Url"/>will contain the Url of the file that finished loading
	/// if the file is a framed document, ie. it will containe the URL of the frame that completed loading,
	/// not the URL of the root frame.
	/// </summary>
	private void OnWebBrowserFrameLoadEnd( object sender, FrameLoadEndEventArgs e )
	{
		OnWebBrowserFrameLoadEnd( e.Url );
	}

	/// <summary>
	/// On load end, backup and reset cookie expire time to one year ahead.
	/// </summary>
	private void OnCookieVisitor( object sender, FrameLoadEndEventArgs e )
	{
		// Only the main frame triggers the cookie pass, so pages with many iframes do not repeat
		// it for every frame.
		if ( e.Frame?.IsMain ?? false )
			FlushCookies();
	}

	/// <summary>
	/// Backup and "hack" client cookies to ensure long expiration time.
	/// </summary>
	private async Task FlushCookies()
	{
		try
		{
			var browser = WebBrowser?.GetBrowser();
			var manager = browser?.GetHost()?.RequestContext?.GetCookieManager( null );
			if ( manager == null )
				return;

			var cookies = await manager.VisitAllCookiesAsync();
			if ( cookies == null )
				return;

			foreach ( var cookie in cookies )
			{
				// Skip persistent cookies that have not expired yet. Cookies without
				// expire time are temporary cookies (until close of browser).
				if ( cookie.Expires.HasValue )
					if ( cookie.Expires.Value > DateTime.Now )
						continue;

				string domain = cookie.Domain?.TrimStart( '.' );
				if ( string.IsNullOrEmpty( domain ) )
					continue;

				string url = ( cookie.Secure ? "https://" : "http://" ) + domain + ( string.IsNullOrEmpty( cookie.Path ) ? "/" : cookie.Path );
				cookie.Expires = DateTime.Now.AddYears( 1 );

				await manager.SetCookieAsync( url, cookie );
			}

			// Writes the changed cookies to disk so they survive a restart.
			manager.FlushStore( null );
		}
		catch ( Exception e )
		{
			// Do nothing - probably no cookies... fails silently.
		}
	}

	/// <summary>
	/// Registers the legacy javascript bridge for <paramref name="name"/>.
	/// </summary>
	protected void RegisterJsObject( string name, object obj )
	{
		// Legacy binding has to be enabled before Register, or the object is not exposed to the
		// page's script.
		CefSharpSettings.WcfEnabled = true;

		WebBrowser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
		WebBrowser.JavascriptObjectRepository.Register( name, obj, false, BindingOptions.DefaultBinder );
	}

	/// <summary>
	/// Setup the web browser.
	/// </summary>
	protected async Task SetWebBrowser( Grid container )
	{
		var control = new BrowserContainer();
		control.ServerRequired = true;
		// The cache key selects the per-account browser profile, keeping sign-in cookies apart
		// between accounts.
		control.AccountCacheKey = App.BrowserCacheKey;

		container.Children.Add( control );

		// WaitAsync returns false when the application is shutting down.
		if ( !await control.WaitAsync() )
		{
			// Shutting down => do not complete rendering view.
			IsBusy = false;
			return;
		}

		// Create the browser visual and the tracking
		// event handlers to detect document modifications.
		try // Faulty doc causes exception
		{
			var wpf = control.GetWpfBrowser();
			// The address is set before the handlers are attached, so the first AddressChanged may
			// not be seen; Address is therefore set by hand below.
			wpf.Address = Uri;

			WebBrowser = wpf;
			// The app receives the same browser instance, so it can drive saving through the page.
			App.WebBrowser = WebBrowser;

			Address = Uri;

			WebBrowser.AddressChanged += OnWebBrowserAddressChanged;
			WebBrowser.LoadingStateChanged += OnWebBrowserLoadingStateChanged;

			WebBrowser.FrameLoadEnd += OnWebBrowserFrameLoadEnd;
			WebBrowser.FrameLoadEnd += OnCookieVisitor;

			WebBrowser.LoadError += OnWebBrowserLoadError;

			// Route console messages from the document to dedicated event handlers.
			WebBrowser.ConsoleMessage += OnWebApp_ConsoleMessage;

			// This handler handles download requests outside of the file cloud system.
			WebBrowser.DownloadHandler = new DownloadHandler();

			// Runs last so subclasses find WebBrowser and all handlers already in place.
			OnSetWebBrowser();
		}
		catch ( Exception e )
		{
			IsBusy = false;

			// Any setup failure ends busy state and is shown to the user instead of leaving an
			// endless overlay.
			await App.Dialog.ShowDialog( DialogsUtil.ErrorV2( e,
					"Anzeige im Dokument-Editor fehlgeschlagen." ) );
		}
	}

	/// <summary>
	/// Handles console messages from the document.
	/// </summary>
	private void OnWebApp_ConsoleMessage( object sender, ConsoleMessageEventArgs e )
	{
		OnConsoleMessage( e.Message );
	}

	/// <summary>
	/// Processes console messages from the document. Can be
	/// used to track the state of the web browser.
	/// </summary>
	protected virtual void OnConsoleMessage( string msg )
	{
	}

	/// <inheritdoc />
	protected override Task OnLoaded()
	{
		if ( WebBrowser == null )
			SetWebBrowser( ( Control as DalmeLio.Apps.Controls.WebApp )?.Container );

		return base.OnLoaded();
	}

	/// <summary>
	/// Refreshes the document view.
	/// </summary>
	protected virtual void OnRefresh()
	{
		WebBrowser?.Reload();
	}

	/// <summary>
	/// Reloads the current document.
	/// </summary>
	protected void ReloadWebBrowser( string url = null, bool ignoreCache = false )
	{
		if ( WebBrowser == null )
			return;

		// A given URL navigates there; without one, the current page reloads.
		if ( !string.IsNullOrEmpty( url ) )
			WebBrowser.Address = url;
		else
			WebBrowser.Reload( ignoreCache );
	}

	/// <summary>
	/// Events handler for WebBrowser.LoadError.  Triggered when the WebBrowser is
	/// unable to complete the loading of the web resource.
	/// </summary>
	private void OnWebBrowserLoadError( object sender, LoadErrorEventArgs e )
	{
		// Clears the overlay even when the page never finishes loading.
		IsBusy = false;
	}

	/// <summary>
	/// Disposes <see cref="WebBrowser"/>.
	/// </summary>
	private void DisposeWebBrowser()
	{
		WebBrowser?.Dispose();
	}
}
