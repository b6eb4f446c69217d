/*
 * Backs a settings popup: switching the light or dark skin, locking the app, opening settings
 * pages, showing the bug-report dialog, and three caller-supplied commands. The popup view is
 * created lazily the first time IsOpen changes, added to the PopupService overlay, and bound to
 * this object as its DataContext. IsOpen drives the popup's visibility, and most commands close
 * the popup after acting by setting IsOpen to false. TriggerService is read without a null check,
 * so it must be assigned before the settings or assistant commands run.
 */
using System.Windows;
using System.Windows.Media;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Security;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.ViewModels;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Requests.Notifications;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.ViewModels.Settings;
using GalaSoft.MvvmLight;
using NeatView.Misc;

namespace DalmeLio.ViewModels.Chrome
{
    public class SettingsPopupChromeVm : ViewModelBase
    {
        private bool _isOpen;
        /// <summary>
        /// The popup view, created once by CreatePopupChromeIfNeeded and then only shown or hidden.
        /// </summary>
        private global::Views.EmptyView _ourPopup;

        /// <summary>
        /// Each command is wrapped so running it also closes the popup. The arguments are executed
        /// without a null check, so they must not be null.
        /// </summary>
        public SettingsPopupChromeVm(
            System.Windows.Input.ICommand showNotes,
            System.Windows.Input.ICommand takeScreenshot,
            System.Windows.Input.ICommand recordScreen)
        {
            ShowNotesCommand = GetAnalyticsCommand(showNotes);
            TakeScreenshotCommand = GetAnalyticsCommand(takeScreenshot);
            RecordScreenCommand = GetAnalyticsCommand(recordScreen);
        }

        public DalmeLio.Core.Services.ITriggerService TriggerService { get; set; }

        public DalmeLio.Core.Base.ISettingsService SettingsService { get; set; }

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                // Setting the current value does nothing, so CreatePopupChromeIfNeeded runs only
                // on a real change.
                if (value == _isOpen)
                    return;

                _isOpen = value;

                RaisePropertyChanged(nameof(IsOpen));

                CreatePopupChromeIfNeeded();
            }
        }

        public bool IsDarkMode
        {
            // There is no backing field; the value is read from the current skin each time.
            get
            {
                return NeatView.Misc.AppSkin.Current.IsDark;
            }
            set
            {
                NeatView.Misc.AppSkin.Current.ChangeSkin(value ? NeatView.Misc.AppSkin.SkinDark : NeatView.Misc.AppSkin.SkinLight);

                // Dark and light are two views of one skin state, so both notifications are
                // raised.
                RaisePropertyChanged(nameof(IsDarkMode));
                RaisePropertyChanged(() => IsLightMode);

                ChangeSkinToDark();
            }
        }

        public bool IsLightMode
        {
            get
            {
                return NeatView.Misc.AppSkin.Current.IsLight;
            }
            set
            {
                NeatView.Misc.AppSkin.Current.ChangeSkin(value ? NeatView.Misc.AppSkin.SkinLight : NeatView.Misc.AppSkin.SkinDark);

                RaisePropertyChanged(nameof(IsLightMode));
                RaisePropertyChanged(() => IsDarkMode);

                ChangeSkinToDark();
            }
        }

        /// <summary>
        /// Accent tile for the assistant entry, built from a fixed RGB color.
        /// </summary>
        public TileTheme AssistantTile { get; } = new TileTheme(System.Windows.Media.Color.FromRgb(0x7b, 0x61, 0xff));

        public string AssistantSubtitle => DalmeLio.Core.Localization.Loc.Get("aw_assistant_able");

        public System.Windows.Input.ICommand OpenSettingsCommand
        {
            // Each read returns a new DelegateCommand; the same holds for the other commands built
            // in their getters.
            get
            {
                return new DelegateCommand(OpenSettings);
            }
        }

        public bool IsAppLockOn
        {
            // Not cached and has no change notification of its own, so RefreshAppLock raises it
            // each time the popup opens or closes.
            get
            {
                return AppVault.IsPasswordSet;
            }
        }

        public System.Windows.Input.ICommand LockAppCommand
        {
            get
            {
                return new DelegateCommand(LockApp);
            }
        }

        public System.Windows.Input.ICommand ReportBugCommand
        {
            get
            {
                return new DelegateCommand(OpenReportBugDialog);
            }
        }

        public System.Windows.Input.ICommand ShowNotesCommand { get; }

        public System.Windows.Input.ICommand TakeScreenshotCommand { get; }

        public System.Windows.Input.ICommand RecordScreenCommand { get; }

        public System.Windows.Input.ICommand ConnectAssistantCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Opens the settings window at the McpSettingsVm page, then closes the popup.
                    TriggerService.Push(new ShowSettingsPageNotification() { Page = typeof(McpSettingsVm) });
                    IsOpen = false;
                });
            }
        }

        public System.Windows.Input.ICommand SetLightThemeCommand
        {
            get
            {
                return new DelegateCommand(SetLightTheme);
            }
        }

        public System.Windows.Input.ICommand SetDarkThemeCommand
        {
            get
            {
                return new DelegateCommand(SetDarkTheme);
            }
        }

        /// <summary>
        /// Shows the dialog on the global sub-dialog overlay, wrapped in a titled dialog, then
        /// closes the popup.
        /// </summary>
        private void OpenReportBugDialog()
        {
            var dialog = new ReportBugDialogViewModel().BuildUp();
            NeatView.Controls.SubDialogOverlay.GetGlobalOverlay()
                .ShowDialog(new NeatView.ViewModels.TitledDialogViewModel(dialog, false));

            IsOpen = false;
        }

        private System.Windows.Input.ICommand GetAnalyticsCommand(System.Windows.Input.ICommand command)
        {
            return new DelegateCommand(() =>
            {
                command.Execute(null);
                IsOpen = false;
            });
        }

        /// <summary>
        /// On the first call, creates the view collapsed and anchored to the top right, adds it to
        /// the overlay, and subscribes to ClosedAll. Because this happens only when _ourPopup is
        /// null, the handler is attached once.
        /// </summary>
        private void CreatePopupChromeIfNeeded()
        {
            var popup = NeatView.Misc.PopupService.GetOverlay();

            if (_ourPopup == null) {
                _ourPopup = new global::Views.EmptyView()
                {
                    Visibility = System.Windows.Visibility.Collapsed,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Margin = new System.Windows.Thickness(0, 15, 270, 0),
                    DataContext = this,
                };
                popup.Add(_ourPopup);

                NeatView.Misc.PopupService.GetOverlay().ClosedAll += Overlay_ClosedAll;
            }

            // Opening calls HideAll with this popup before making it visible and showing the
            // closing border. Closing sets it to Hidden and removes the border.
            if (IsOpen) {
                popup.HideAll(_ourPopup);
                _ourPopup.Visibility = System.Windows.Visibility.Visible;
                popup.ShowClosingBorder();
            }
            else {
                _ourPopup.Visibility = System.Windows.Visibility.Hidden;
                popup.HideClosingBorder();
            }

            // Re-raises the theme flags and the app-lock state, whose sources can change without
            // notifying this object, so the popup shows current values.
            RaisePropertyChanged(nameof(IsDarkMode));
            RaisePropertyChanged(nameof(IsLightMode));

            RefreshAppLock();
        }

        private void Overlay_ClosedAll(object sender, UIElement e)
        {
            // When the event names this popup, nothing changes; for any other element, the popup
            // closes.
            if (e == _ourPopup)
                return;

            IsOpen = false;
        }

        private void OpenSettings()
        {
            TriggerService.Push(new ShowSettingsPageNotification());
            IsOpen = false;
        }

        private void ChangeSkinToDark()
        {
            NeatView.Misc.AppSkin.Current.ChangeSkin(IsDarkMode == true ? NeatView.Misc.AppSkin.SkinDark : NeatView.Misc.AppSkin.SkinLight);
        }

        /// <summary>
        /// Applies the chosen skin, then raises both flags because they read from the same skin.
        /// </summary>
        private void ChangeSkin(bool isDark)
        {
            NeatView.Misc.AppSkin.Current.ChangeSkin(isDark ? NeatView.Misc.AppSkin.SkinDark : NeatView.Misc.AppSkin.SkinLight);

            RaisePropertyChanged(nameof(IsDarkMode));
            RaisePropertyChanged(nameof(IsLightMode));
        }

        public void RefreshAppLock()
        {
            RaisePropertyChanged(nameof(IsAppLockOn));
        }

        /// <summary>
        /// Closes the popup before locking the app.
        /// </summary>
        private void LockApp()
        {
            IsOpen = false;
            AppVault.Lock();
        }

        private void SetLightTheme()
        {
            ChangeSkin(isDark: false);
        }

        private void SetDarkTheme()
        {
            ChangeSkin(isDark: true);
        }
    }
}
