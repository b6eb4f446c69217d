/*
 * Backs a settings page that shows the current license and lets the user start a trial, enter a
 * key, deactivate, copy the key or start a process from a stored string. OnLoaded and each
 * successful activation or deactivation call RefreshLicenseInfo. That method pulls a LicenseInfo
 * from the licensing service into one field and raises change notifications for every read-only
 * property derived from it. The three license commands share one sequence: an optional prompt, a
 * busy dialog, the service call, then an information or error dialog. Both service properties must
 * be assigned before the page loads or any command runs.
 */
using DalmeLio.Core.Services;
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Models;
using DalmeLio.Models.License;
using DalmeLio.Services;
using DalmeLio.Views.Dialogs;
using GalaSoft.MvvmLight;
using NeatView.ViewModels;
using NeatView.Misc;

namespace DalmeLio.ViewModels.Settings
{
    public class LicenseSettingsPageViewModel : DialogViewModel<c.l11ii11Il1iI1>
    {
        private SettingsLicense settings;

        /// <summary>
        /// These two services are set only through the public properties below. If they are still
        /// null, Settings, OnLoaded and the commands throw a NullReferenceException.
        /// </summary>
        private ISettingsService settingsService;

        private ILicensingService licensingService;

        /// <summary>
        /// This is the only source for every license property below. Null makes HasLicense,
        /// IsTrialLicense and IsFullLicense false and the other properties null.
        /// </summary>
        private LicenseInfo licenseInfo;

        public ISettingsService SettingsService
        {
            get
            {
                return settingsService;
            }
            set
            {
                settingsService = value;
            }
        }

        public ILicensingService LicensingService
        {
            get
            {
                return licensingService;
            }
            set
            {
                licensingService = value;
            }
        }

        public override string Title
        {
            get
            {
                return bu.mw(452063867);
            }
        }

        /// <summary>
        /// Loaded lazily: the first read asks the settings service and keeps the result. If the
        /// service returns null, later reads ask again.
        /// </summary>
        public SettingsLicense Settings
        {
            get
            {
                if ((object)settings != null)
                {
                    return settings;
                }
                settings = SettingsService.GetSettings<SettingsLicense>();
                return settings;
            }
        }

        private LicenseInfo GetLicenseInfo()
        {
            return licenseInfo;
        }

        private void SetLicenseInfo(LicenseInfo value)
        {
            licenseInfo = value;
        }

        /// <summary>
        /// Each read builds a new DelegateCommand, so a binding gets a fresh instance every time it
        /// reads the property.
        /// </summary>
        public ICommand ActivateTrialCommand
        {
            get
            {
                return new DelegateCommand(ActivateTrial);
            }
        }

        public ICommand EnterLicenseKeyCommand
        {
            get
            {
                return new DelegateCommand(EnterLicenseKey);
            }
        }

        public ICommand DeactivateCommand
        {
            get
            {
                return new DelegateCommand(Deactivate);
            }
        }

        public bool IsTrialLicense
        {
            get
            {
                LicenseInfo info = GetLicenseInfo();
                if (info == null)
                {
                    return false;
                }
                return info.IsTrial;
            }
        }

        /// <summary>
        /// Depends only on Tier, not on IsTrial, so an info with both a tier and IsTrial set counts
        /// as full and trial at once. A null or "" tier gives false.
        /// </summary>
        public bool IsFullLicense
        {
            get
            {
                string tier = GetLicenseInfo()?.Tier;
                return !string.IsNullOrEmpty(tier);
            }
        }

        public bool HasLicense
        {
            get
            {
                if (GetLicenseInfo() == null)
                {
                    return false;
                }
                return true;
            }
        }

        public string Key
        {
            get
            {
                return GetLicenseInfo()?.Key;
            }
        }

        public string LicensedTo
        {
            get
            {
                return GetLicenseInfo()?.LicensedTo;
            }
        }

        public int? RemainingDays
        {
            get
            {
                return GetLicenseInfo()?.RemainingDays;
            }
        }

        public string Tier
        {
            get
            {
                return GetLicenseInfo()?.Tier;
            }
        }

        public DateTime? FreeUpdatesUntil
        {
            get
            {
                return GetLicenseInfo()?.FreeUpdatesUntil;
            }
        }

        public ICommand CopyKeyToClipboardCommand
        {
            get
            {
                return new DelegateCommand(CopyKeyToClipboard);
            }
        }

        public ICommand PurchaseCommand
        {
            get
            {
                return new DelegateCommand(Purchase);
            }
        }

        /// <summary>
        /// The service call may throw. Activation and deactivation catch the exception, while
        /// OnLoaded passes it on to its caller.
        /// </summary>
        private async Task RefreshLicenseInfo()
        {
            LicenseInfo info = await LicensingService.GetInfo();
            // The field is set before any notification, so bindings that re-read a property on
            // each event see the new info.
            SetLicenseInfo(info);
            // The derived properties raise nothing themselves, so each one is announced here. The
            // lambda only names the property for RaisePropertyChanged. A property added later must
            // join this list or bound views keep the old value.
            Expression<Func<bool>> expression = () => IsTrialLicense;
            RaisePropertyChanged(expression);
            Expression<Func<bool>> expression2 = () => IsFullLicense;
            RaisePropertyChanged(expression2);
            Expression<Func<bool>> expression3 = () => HasLicense;
            RaisePropertyChanged(expression3);
            Expression<Func<string>> expression4 = () => Key;
            RaisePropertyChanged(expression4);
            Expression<Func<string>> expression5 = () => Tier;
            RaisePropertyChanged(expression5);
            Expression<Func<string>> expression6 = () => LicensedTo;
            RaisePropertyChanged(expression6);
            Expression<Func<int?>> expression7 = () => RemainingDays;
            RaisePropertyChanged(expression7);
            Expression<Func<DateTime?>> expression8 = () => FreeUpdatesUntil;
            RaisePropertyChanged(expression8);
        }

        protected override async Task OnLoaded()
        {
            await RefreshLicenseInfo();
        }

        private async void ActivateTrial()
        {
            // The busy dialog is created before the try so that the catch block can close it.
            BusyDialogViewModel busy = new BusyDialogViewModel();
            try
            {
                // This show call is not awaited, so the service call starts while the busy dialog
                // is up. Awaiting it here would stall until the dialog closed.
                Dialog.xb.ShowDialog(busy);
                await LicensingService.ActivateTrial();
                await RefreshLicenseInfo();
                await busy.Close();
                // The success message appears only after the refresh and after busy has closed.
                await Dialog.xb.ShowDialog(DialogsUtil.Information(bu.mw(452061443)));
            }
            catch (Exception exception)
            {
                // A failure in the service call or in the refresh lands here. Busy is closed
                // first, then the text from GetException is shown as an error.
                await busy.Close();
                string text = exception.GetException();
                await Dialog.xb.ShowDialog(DialogsUtil.Error(text));
            }
        }

        private async void EnterLicenseKey()
        {
            o licenseKeyDialog = new o();
            // The prompt is awaited. If its DialogResult is false, the method returns before any
            // busy dialog or service call.
            await Dialog.xb.ShowDialog(licenseKeyDialog);
            if (!licenseKeyDialog.DialogResult)
            {
                return;
            }
            BusyDialogViewModel busy = new BusyDialogViewModel();
            try
            {
                Dialog.xb.ShowDialog(busy);
                // The prompt's Text is passed unchanged to Activate.
                await LicensingService.Activate(licenseKeyDialog.Text);
                await RefreshLicenseInfo();
                await busy.Close();
                await Dialog.xb.ShowDialog(DialogsUtil.Information(bu.mw(452061477)));
            }
            catch (Exception exception)
            {
                await busy.Close();
                string text = exception.GetException();
                await Dialog.xb.ShowDialog(DialogsUtil.Error(text));
            }
        }

        private async void Deactivate()
        {
            TextMessageDialogViewModel dialog = new TextMessageDialogViewModel(bu.mw(452063914), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            await Dialog.xb.ShowDialog(dialog);
            // Any result other than Yes returns before the service is called.
            if (dialog.Result != MessageBoxResult.Yes)
            {
                return;
            }
            BusyDialogViewModel busy = new BusyDialogViewModel();
            try
            {
                Dialog.xb.ShowDialog(busy);
                await LicensingService.DeactivateCurrentLicense();
                // Here busy closes before the refresh, unlike the two activation commands, so the
                // refresh runs without the busy dialog.
                await busy.Close();
                await RefreshLicenseInfo();
                await Dialog.xb.ShowDialog(DialogsUtil.Information(bu.mw(452063841)));
            }
            catch (Exception exception)
            {
                await busy.Close();
                string text = exception.GetException();
                await Dialog.xb.ShowDialog(DialogsUtil.Error(text));
            }
        }

        private void CopyKeyToClipboard()
        {
            // Copies whatever Key returns at this moment, which is read from licenseInfo.
            Clipboard.SetText(Key);
        }

        private void Purchase()
        {
            // Unlike the async commands, this shows no busy or error dialog, and an exception from
            // Process.Start propagates out of the command.
            Process.Start(bu.mw(452064896));
        }
    }
}
