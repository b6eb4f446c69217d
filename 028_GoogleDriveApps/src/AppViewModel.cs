using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Apps;
using DalmeLio.Apps.Settings;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using GoogleDrive;

namespace GoogleDriveApps
{
	/// <summary>
	/// User dialog.
	/// </summary>
	public partial class App
	{
		public App( AppViewModel viewModel )
		{
			DataContext = viewModel;
			InitializeComponent();
		}
	}

	/// <summary>
	/// Dialog view model.
	/// </summary>
	public class AppViewModel : WebAppViewModel
	{
		public AppViewModel( WebApp app ) : base( app )
		{
		}

		public override Type DialogControl => typeof( App );

		public string OpeningTextDescription => Loc.Get(
			"OpeningDocumentXInDefaultBrowserDescription", App.DisplayName );

		protected override void OnSetWebBrowser()
		{
			WebBrowserKeyDown += OnWebBrowserKeyDown;
		}

		protected override Task OnClosing( CancelEventArgs args )
		{
			// Unsubscribed before closing so that late key presses no longer raise file
			// modifications.
			WebBrowserKeyDown -= OnWebBrowserKeyDown;
			return base.OnClosing( args );
		}

		private void OnWebBrowserKeyDown( object sender, KeyEventArgs e )
		{
			// Typing marks the file modified only when it lives outside the host storage, because
			// those files have to be copied back.
			if( !IsSourceStorageMatchesHostStorage )
			{
				RaiseFileModified();
			}
		}

		protected override Task OnLoaded()
		{
			// The browser is placed in the dialog's root grid; if the control is not an App, null
			// is passed.
			SetWebBrowser( ( Control as App )?.RootGrid );
			return Task.CompletedTask;
		}
	}

	/// <summary>
	/// Abstract google drive app.
	/// Works with both GoogleDrivePublicApps and GoogleDrivePrivateApps.
	/// </summary>
	public abstract class GoogleDriveBaseApp : CloudWebApp
	{
		private GoogleDrive.Api Api => ApiProvider.GetApi( HostStorage ) as GoogleDrive.Api;

		/// <inheritdoc/>
		protected override Type ViewModelType => typeof( AppViewModel );

		/// <inheritdoc/>
		public override Type HostStorageType => typeof( Account );

		/// <inheritdoc/>
		public override string HostStorageName => "Google Drive";

		/// <inheritdoc/>
		public override bool IsDocumentCreationApp => true;

		/// <inheritdoc/>
		public override bool RequireFullDialog => true;

		private string _url;

		/// <inheritdoc/>
		public override string Url => _url;

		/// <inheritdoc/>
		/// Google drive storage is used for apps provided by other storages too.
		/// Including AlternativeWebApps, which have higher priority.
		/// All this apps must have a common account deriving from Google.Account.
		public override AccountBase GetHostStorage( AccountBase srcStorage )
		{
			// Full names are compared rather than types, so an account whose type is named like
			// Account but is a different type instance is still used as the host; otherwise the
			// first Account in the provider is used, or null if there is none.
			return srcStorage.GetType().FullName == typeof( Account ).FullName
				? srcStorage
				: AccountsProvider.Instance.Accounts.FirstOrDefault( x => x is Account );
		}

		/// <inheritdoc/>
		protected override Task<FileEntryBase> GetTempWorkFolder()
		{
			return HostStorage.GetTempFolder();
		}

		/// <inheritdoc/>
		public override async Task<FileEntryBase> CreateFile( string name )
		{
			var file = await Api.CreateGoogleDoc( name, WorkFolder );
			// The new file is added to the work folder's cache so it is listed without a reload.
			HostStorage.Cache.Add( WorkFolder, file );
			return file;
		}

		/// <inheritdoc/>
		protected override DocEditOpenMode OpenModeSetting
		{
			get
			{
				return SettingsService.GetSettings<SettingsApps>().GoogleDocsOpenMode;
			}
			set
			{
				SettingsService.GetSettings<SettingsApps>().GoogleDocsOpenMode = value;
			}
		}

		/// <inheritdoc/>
		protected override async Task OnOpen()
		{
			var file = (FileEntry)File;
			var openMode = await ResolveOpenMode();
			// Files not yet in the online format are converted first, because the edit link is
			// only fetched after conversion.
			if( !file.IsGoogleAppsFile )
			{
				await Api.ConvertToGoogleDoc( file );
			}
			var editLink = await Api.GetEditLink( file, openMode );
			// Kept so that OnClosed can revoke the share permission this link created.
			_editLink = editLink;
			_url = _editLink.Url;
			await base.OnOpen();
		}

		/// <inheritdoc/>
		protected override async Task OnClosed()
		{
			/* Delete shared permission for a link to be inaccessible any longer. */
			try
			{
				// Only permissions created while opening are revoked, so sharing that existed
				// before stays in place. Failures are swallowed so that closing always completes.
				if( _editLink?.CreatedByUs == true )
				{
					await Api.RevokeSharePermission( _editLink.ShareItemId, _editLink.CreatedPermissionId );
				}
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// Is app temporarily highly prioritized for a dir.
		/// </summary>
		/// <param name="dir">Directory to open app in.</param>
		public override bool IsPrioritized( FileEntryBase dir )
		{
			var account = AccountsProvider.Instance.Get( dir.AccountId );
			// True only for Google Drive accounts and only while the setting is on.
			return account is Account &&
				SettingsService.GetSettings<SettingsApps>().DefaultUseGoogleDocsForGoogleDrive;
		}

		private EditLink _editLink;
	}
}
