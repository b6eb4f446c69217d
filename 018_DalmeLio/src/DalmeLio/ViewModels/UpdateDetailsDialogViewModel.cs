/*
 * View model for a dialog that shows update details from a URL in an embedded Chromium browser.
 * Once the browser is ready, it loads the URL, and after the main frame finishes it runs a script
 * that hides a header and adjusts padding. On closing, it disposes the browser and stores the
 * inverse of the do-not-show-again choice in common settings, so SettingsService must be assigned
 * before the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using CefSharp;
using CefSharp.Wpf;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Models;
using DalmeLio.Misc;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Views;

namespace DalmeLio.ViewModels
{
	public sealed class UpdateDetailsDialogViewModel : DialogViewModel<UpdateDetailsDialogView>
	{
		private readonly string _updateUrl;
		private ISettingsService _settingsService;
		private bool _doNotShowAgain;

		public UpdateDetailsDialogViewModel(string updateUrl)
		{
			_updateUrl = updateUrl;
		}

		public override string Title => Loc.Get("NewVersionItem");
		public override object Icon => FlatIcon.Get("ClockInCubeIcon");

		protected override ICommand EscCommand => CloseCommand;

		public ICommand OpenExternally => new DelegateCommand(() =>
		{
			Process.Start(new ProcessStartInfo(_updateUrl) { UseShellExecute = true });
		});

		public ISettingsService SettingsService
		{
			get => _settingsService;
			set => _settingsService = value;
		}

		protected override async Task OnLoaded()
		{
			// If WaitAsync reports false, no URL is loaded and no handler is attached.
			if (await Dialog.Browser.WaitAsync())
			{
				var browser = Dialog.Browser.GetWpfBrowser();
				EventHandler<FrameLoadEndEventArgs> onLoadEnd = null;
				onLoadEnd = (sender, args) =>
				{
					// Sub-frames also raise FrameLoadEnd, and the script targets elements of the
					// main page only.
					if (!args.Frame.IsMain)
						return;
					// The handler unsubscribes first, so the script runs once and not on later
					// navigations.
					browser.FrameLoadEnd -= onLoadEnd;
					browser.ExecuteScriptAsync(@"
document.getElementsByClassName('Box-header')[0].style.display = 'none';
document.getElementsByClassName('release-notes-container')[0].style.padding = '10px';
document.getElementsByClassName('application-main')[0].style.paddingRight = 0;
document.getElementsByClassName('application-main')[0].style.paddingLeft = 0;");
				};
				browser.FrameLoadEnd += onLoadEnd;
				browser.LoadUrl(_updateUrl + @"#web_app_style");
			}
		}

		public bool DoNotShowAgain
		{
			get => _doNotShowAgain;
			set => _doNotShowAgain = value;
		}

		protected override Task OnClosing(CancelEventArgs e)
		{
			Dialog.Browser.Dispose();

			SettingsService.GetSettings<SettingsCommon>().ShowUpdateDetails = !DoNotShowAgain;

			return base.OnClosing(e);
		}

		protected override bool IsFocused() => Dialog.IsKeyboardFocusWithin;
	}
}
