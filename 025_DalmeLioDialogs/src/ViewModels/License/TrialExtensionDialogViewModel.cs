/*
 * Runs a two-step trial-extension dialog. SendCodeCommand checks the email and asks
 * LicensingService to send a verification code. ConfirmCommand then submits the code the user
 * typed, shows a success modal and closes the dialog with true. LicensingService must be assigned
 * before either command runs. Each service call sets IsBusy around it, and an exception from
 * either step becomes an error in the inline status line, which is rebuilt from the status text
 * and the statusIsError flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views.License;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.License
{
    public class TrialExtensionDialogViewModel : DialogViewModel<TrialExtensionDialog>
    {
        private string email, code, status;
        private bool isCodeSent, isBusy, statusIsError;

        public TrialExtensionDialogViewModel()
        {
        }

        public override string Title => Loc.Get("LicenseTrialExtensionTitle");

        public override object Icon => FlatIcon.Get("flat-icon-note");

        public ILicensingService LicensingService { get; set; }

        public string Body => Loc.Get("LicenseTrialExtensionBody", ServiceEndpoints.TrialExtensionDays);

        public string Email
        {
            get => email;
            set
            {
                email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public string Code
        {
            get => code;
            set
            {
                code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        /// <summary>
        /// Opt-in for product announcements / updates.
        /// Sent to the server with the email code request.
        /// </summary>
        public bool MarketingOptIn { get; set; }

        /// <summary>True after a verification code has been sent to the email.</summary>
        public bool IsCodeSent
        {
            get => isCodeSent;
            private set
            {
                isCodeSent = value;
                RaisePropertyChanged(() => IsCodeSent);
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>Inline status line, shown as an info or error message.</summary>
        public string Status
        {
            get => status;
            private set
            {
                status = value;
                RaisePropertyChanged(() => Status);
                RaisePropertyChanged(() => StatusMessages);
                RaisePropertyChanged(() => HasStatus);
            }
        }

        /// <summary>
        /// Yields zero messages when the status is null or empty, otherwise one message.
        /// statusIsError, read at the moment of the get, picks whether it is an info or an error
        /// message.
        /// </summary>
        public IEnumerable<UiMessage> StatusMessages => !string.IsNullOrEmpty(status)
            ? new[] { statusIsError ? UiMessage.AsError(status) : UiMessage.AsInfo(status) }
            : Enumerable.Empty<UiMessage>();

        public bool HasStatus => !string.IsNullOrEmpty(status);

        /// <summary>
        /// The flag is written before Status because the Status setter raises StatusMessages.
        /// Bindings that re-read it must already see the new kind; in the other order they would
        /// show the new text with the old kind.
        /// </summary>
        private void SetStatus(string text, bool isError)
        {
            statusIsError = isError;
            Status = text;
        }

        /// <summary>
        /// A new command instance is built on every read of this property.
        /// </summary>
        public ICommand SendCodeCommand => new DelegateCommand(async () =>
        {
            // Only a blank value or a missing "@" is rejected here. For example, "a@" passes and
            // is sent on to the service.
            if (string.IsNullOrWhiteSpace(Email) || !Email.Contains("@"))
            {
                SetStatus(Loc.Get("LicenseTrialExtensionErrorEmail"), true);
                return;
            }

            IsBusy = true;
            try
            {
                // The service returns the granted number of days, which is shown in the
                // confirmation text along with the trimmed email.
                var days = await LicensingService.RequestTrialExtension(Email.Trim(), MarketingOptIn);
                IsCodeSent = true;
                SetStatus(Loc.Get("LicenseTrialExtensionCodeSent", Email.Trim(), days), false);
            }
            catch (Exception ex)
            {
                SetStatus(ex.GetMsg(), true);
            }
            finally
            {
                IsBusy = false;
            }
        });

        public ICommand ConfirmCommand => new DelegateCommand(async () =>
        {
            // An empty code returns without setting any status, so the user gets no feedback.
            if (string.IsNullOrWhiteSpace(Code))
                return;

            IsBusy = true;
            try
            {
                await LicensingService.ConfirmTrialExtension(Code.Trim());

                // Busy is cleared before the success modal is shown, so the dialog is not left
                // busy while that modal waits. The finally block clears it again on the error
                // path.
                IsBusy = false;

                // Confirmation modal as the success feedback.
                await Dialog.Overlay.ShowDialog(DialogsUtil.Information(Loc.Get("LicenseTrialExtensionSuccess", ServiceEndpoints.TrialExtensionDays)), false);
                await CloseDialog(true);
            }
            catch (Exception ex)
            {
                SetStatus(ex.GetMsg(), true);
            }
            finally
            {
                IsBusy = false;
            }
        });

        public ICommand CancelCommand => new DelegateCommand(async () =>
        {
            await CloseDialog(false);
        });
    }
}
