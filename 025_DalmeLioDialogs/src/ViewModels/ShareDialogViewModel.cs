/*
 * Fetches a share link for one browser item, can shorten it through an HTTP service, and offers
 * copy, QR code, email and open-in-browser commands for it. OnLoaded either shows a confirmation
 * sub-dialog first or starts GetSharedLinkInternal directly. That fetch marks the link as pending,
 * gets the link from the item's account connection manager, and assigns Url directly or through
 * ShortenUrl when auto-shortening is on. Setting Url re-raises the derived visibility properties
 * and requeries commands, so every command gated on Url enables once a link arrives.
 * SettingsService must be assigned before loading, because OnLoaded and IsUrlShortenAvailable read
 * it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.Model;
using DalmeLio.Dialogs.Views;
using DalmeLio.Transfers.GUI;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using RalroRel;
using Serilog;
using System.Windows.Forms;

namespace DalmeLio.Dialogs.ViewModels
{
    public class ShareDialogViewModel : DialogViewModel<ShareDialog>
    {
        /// <summary>
        /// The single item being shared. Its account and model are read when fetching, and it is
        /// wrapped in a one-element list for the email dialog.
        /// </summary>
        private readonly BrowserItemViewModel mFile;

        private string mUrl;
        /// <summary>
        /// Backs IsShorteningInProcess.
        /// </summary>
        private bool mNeedCopy;
		private bool mLinkCopied;
		private bool mIsLinkRequested;
		private bool mIsLinkPending;
		private ISettingsService mSettingsService;

		public ShareDialogViewModel(BrowserItemViewModel file)
		{
			mFile = file;
		}
		private static string GetEndpoint()
        {
            // ShortenUrl appends "/app" to this path and posts its requests there.
            return ServiceEndpoints.BaseUrl + "/shorten/url";
        }

        public ISettingsService SettingsService
        {
            get => mSettingsService;
            set => mSettingsService = value;
        }

        public override string Title => Loc.Get("Share");
        public override object Icon => FlatIcon.Get(FlatIcon.DEFAULT_RED);

        protected override ICommand EscCommand => CloseCommand;
        protected override ICommand EnterCommand => CopyToClipboardCommand;

        public string Url
        {
            get => mUrl;
            set
            {
                mUrl = value;
                RaisePropertyChanged(() => Url);
                RaisePropertyChanged(() => IsUrlShortenAvailable);
                RaisePropertyChanged(() => IsShortenSlotVisible);
                // Requerying makes the WPF command manager re-evaluate each command's CanExecute,
                // and most of those checks depend on Url.
                GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
            }
        }

        public bool EmailRequested { get; private set; }

        public bool IsLinkRequested
        {
            get => mIsLinkRequested;
            private set
            {
                if (value == mIsLinkRequested)
                    return;
                mIsLinkRequested = value;
                RaisePropertyChanged(nameof(IsLinkRequested));
            }
        }

        public ShareViaEmailDialogViewModel CreateEmailDialog()
        {
            // The current Url becomes the first file's link, so a fetched or shortened link
            // carries over into the email dialog.
            var dialog = new ShareViaEmailDialogViewModel(new List<BrowserItemViewModel> { mFile }).BuildUp();
            dialog.Files[0].Link = Url;
            return dialog;
        }

        public bool IsShorteningInProcess
        {
            get => mNeedCopy;
            set
            {
                // Returning early on an unchanged value avoids redundant notifications and command
                // requeries.
                if (value == mNeedCopy)
                    return;
                mNeedCopy = value;
                RaisePropertyChanged(nameof(IsShorteningInProcess));
                GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
            }
        }

        public bool IsLinkPending
        {
            get => mIsLinkPending;
            private set
            {
                if (value == mIsLinkPending)
                    return;
                mIsLinkPending = value;
                RaisePropertyChanged(nameof(IsLinkPending));
                RaisePropertyChanged(() => IsShortenSlotVisible);
                GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
            }
        }

        /// <summary>
        /// The shorten slot stays visible while a link is being fetched, and also when manual
        /// shortening is available.
        /// </summary>
        public bool IsShortenSlotVisible => IsLinkPending || IsUrlShortenAvailable;
        public bool IsCopyIconVisible => !IsCopied;

        public bool IsCopied
        {
			get => mLinkCopied;
			private set
			{
				if (value == mLinkCopied)
					return;
				mLinkCopied = value;
				RaisePropertyChanged(nameof(IsCopied));
                RaisePropertyChanged(() => IsCopyIconVisible);
            }
		}
        /// <summary>
        /// Each access builds a new DelegateCommand. It is enabled only when Url is non-empty.
        /// </summary>
        public ICommand CopyToClipboardCommand => new DelegateCommand(async () =>
        {
            try
            {
                // With copy set to true, the data stays on the clipboard after the application
                // exits. The call retries 5 times, 200 ms apart, if the clipboard is busy.
                GuiUtils.Invoke(() => Clipboard.SetDataObject(Url, true, 5, 200), true);
                IsCopied = true;
                // IsCopied stays true for 1.2 seconds, which hides the copy icon through
                // IsCopyIconVisible, and then reverts.
                await Task.Delay(1200);
                IsCopied = false;
            }
            catch (Exception e)
            {
                IsCopied = false;
                Dialog.subDialogOverlay.ShowDialog(
                    DialogsUtil.Error(null, "Unable to copy to Clipboard", "Something interfered with the clipboard operation."));
            }
        }, () => !string.IsNullOrEmpty(Url));
        public ICommand ShowQrCodeCommand => new DelegateCommand(() =>
        {
            var dialog = new QrCodeDialogViewModel(Url);
            Dialog.subDialogOverlay.ShowDialog(dialog);
        }, () => !string.IsNullOrEmpty(Url));
        public ICommand ShareViaEmailCommand => new DelegateCommand(() =>
        {
            // After the dialog closes with a true result, callers can read EmailRequested.
            // CreateEmailDialog builds the follow-up dialog.
            EmailRequested = true;
            CloseDialog(true);
        }, () => !string.IsNullOrEmpty(Url));
        public ICommand NavigateExternalCommand => new DelegateCommand(() =>
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Url) { UseShellExecute = true });
        }, () => !string.IsNullOrEmpty(Url));
        /// <summary>
        /// The Task from ShortenUrl is discarded. A second run is blocked because the
        /// IsShorteningInProcess setter requeries CanExecute.
        /// </summary>
        public ICommand ShortenUrlCommand => new DelegateCommand(() => ShortenUrl(), () => IsActualUrl() && !IsShorteningInProcess);

        /// <summary>
        /// Manual shortening is offered only when the server allows shortening, Url is an actual
        /// link, and AutoShorten is off. With AutoShorten on, shortening already happened during
        /// the fetch.
        /// </summary>
        public bool IsUrlShortenAvailable => !ServerConfiguration.Instance.UrlShortenerDisabled && IsActualUrl() && !SettingsService.GetSettings<SettingsShare>().AutoShorten;
        private bool IsActualUrl()
        {
            // A Url that is empty or contains the text "a file" does not count as an actual link.
            return !string.IsNullOrEmpty(Url) && !Url.Contains("a file");
        }

        protected override async Task OnLoaded()
        {
            if (SettingsService.GetSettings<SettingsShare>().ShowConfirmationDialog)
            {
                var shareConfirmation = new ShareConfirmationDialogViewModel().BuildUp();
                // The awaited confirmation decides the outcome: a false DialogResult closes the
                // share dialog with false, and no fetch starts.
                await Dialog.subDialogOverlay.ShowDialog(shareConfirmation, true);
                if (shareConfirmation.DialogResult)
                {
                    IsLinkRequested = true;
                    // The fetch is started without being awaited, so OnLoaded returns while the
                    // link loads. GetSharedLinkInternal reports its own errors.
                    _ = GetSharedLinkInternal();
                }
                else
                {
                    CloseDialog(false);
                }
            }
            else
            {
                IsLinkRequested = true;
                _ = GetSharedLinkInternal();
            }
        }

        /// <summary>
        /// Sets IsLinkPending for the whole fetch. With auto-shortening enabled and the shortener
        /// not disabled, Url is assigned through ShortenUrl, which keeps the raw link if shortening fails.
        /// </summary>
        private async Task GetSharedLinkInternal()
        {
            try
            {
                IsLinkPending = true;

                // The connection manager is chosen by the item's account, and it produces the link
                // for the item's model.
                var manager = ConnectionManagerProvider.GetConnectionManager(mFile.Account);
                var link = await manager.GetShareLink(mFile.Model);

                var settings = SettingsService.GetSettings<SettingsShare>();
                if (!ServerConfiguration.Instance.UrlShortenerDisabled && settings.AutoShorten)
                {
                    // The link is passed explicitly, so ShortenUrl shortens it rather than the
                    // current Url, which has not been set yet.
                    await ShortenUrl(link);
                }
                else
                {
                    Url = link;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to get share link.");

                // On any failure the error is shown and the dialog then closes with false, so the
                // user is not left on an empty share dialog.
                var errorDialog = DialogsUtil.ErrorV2(e, "Could not share this file!", "Something interfered with the operation.");
                await Dialog.subDialogOverlay.ShowDialog(errorDialog);
                CloseDialog(false);
            }
            finally
            {
                // Clearing this in finally hides the pending slot whether the fetch succeeded or
                // failed.
                IsLinkPending = false;
            }
        }
        private async Task ShortenUrl(string url = null)
        {
            try
            {
                IsShorteningInProcess = true;

                // url1 is the argument on the automatic path, or the current Url when the manual
                // command calls with no argument.
                string url1 = url ?? Url;
                var request = new ShortenUrlRequest
                {
                    MachineId = DalmeLio.Core.Base.DeviceId.Get(),
                    Url = url1,
                };
                var postData = CommonHelper.ToJsonString(request);
                // The JSON request text is passed through CommonHelper.Hash, and its result
                // becomes the POST body.
                postData = CommonHelper.Hash(postData);

                var client = new HttpClient($"{GetEndpoint()}/app", "application/json", postData, "POST");
                await client.GetResponseAsync(true);

                // The response text is parsed as a ShortenUrlResponse, and its Url replaces the
                // current one, which also triggers the setter's notifications.
                var response = CommonHelper.ParseJsonObject<ShortenUrlResponse>(client.ResponseText);
                Url = response.Url;
            }
            catch (Exception e)
            {
                // Only the automatic path restores the passed link. On the manual path Url already
                // holds the unshortened link and stays unchanged.
                if (url != null)
                    Url = url;
                var errorDialog = DialogsUtil.ErrorV2(e, "Operation failed", "Url-shortening service unavailable: the url was not shortened.");
                await Dialog.subDialogOverlay.ShowDialog(errorDialog);
            }
            finally
            {
                IsShorteningInProcess = false;
                // These are raised again because on failure Url may not have been reassigned, so
                // the setter's notifications would not have fired.
                RaisePropertyChanged(() => IsUrlShortenAvailable);
                RaisePropertyChanged(() => IsShortenSlotVisible);
            }
        }
    }
}
