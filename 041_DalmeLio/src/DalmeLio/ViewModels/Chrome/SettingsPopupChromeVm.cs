/*
 * Drives a settings popup in the window chrome. It creates its view on first use, adds it to the
 * shared popup overlay, and shows or hides it each time IsOpen changes. Commands open the settings
 * page through a trigger notification, show about or bug-report dialogs on the global sub-dialog
 * overlay, or switch between light and dark skins; the settings, about and bug-report commands
 * also close the popup. AppName is filled in from the licensing service after build-up and again
 * on every open or close. The services are set through properties, so they must be assigned before
 * the commands run or IsOpen changes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using App.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.ViewModels;
using DalmeLio.Requests.Commands.eTerminal.Aliases;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Notifications.Shell;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using NeatView.Views;

namespace DalmeLio.ViewModels.Chrome
{
    public class SettingsPopupChromeVm : ViewModelBase, IBuildUpInitialize
    {
        private bool _isOpen;
        private SettingsPopupChromeView _view;
        private ITriggerService _triggerService;
        private ISettingsService _settingsService;
        private ILicensingService _licensingService;

        private string _appName;

        public SettingsPopupChromeVm()
        {
        }

        public ITriggerService TriggerService
        {
            get => _triggerService;
            set => _triggerService = value;
        }

        public ISettingsService SettingsService
        {
            get => _settingsService;
            set => _settingsService = value;
        }

        public ILicensingService LicensingService
        {
            get => _licensingService;
            set => _licensingService = value;
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                // The early return makes UpdateState run only on a real change, so setting false
                // on an already closed popup does no overlay work.
                if (value == _isOpen)
                {
                    return;
                }

                _isOpen = value;
                RaisePropertyChanged(() => IsOpen);
                UpdateState();
            }
        }

        public bool IsDarkMode
        {
            // There is no backing field; the value is read from the current application skin, so
            // it follows skin changes made anywhere.
            get => AppSkin.Current.Skin == AppSkin.DarkModeSkin;
            set
            {
                // Assigning false selects the light skin. Both flags are raised because they are
                // complementary views of the same skin.
                AppSkin.Current.ChangeSkin(value ? AppSkin.DarkModeSkin : AppSkin.LightModeSkin);
                RaisePropertyChanged(() => IsDarkMode);
                RaisePropertyChanged(nameof(IsLightMode));
                ChangeWindowSkinTo();
            }
        }

        public bool IsLightMode
        {
            get => AppSkin.Current.Skin == AppSkin.LightModeSkin;
            set
            {
                AppSkin.Current.ChangeSkin(value ? AppSkin.LightModeSkin : AppSkin.DarkModeSkin);
                RaisePropertyChanged(() => IsLightMode);
                RaisePropertyChanged(nameof(IsDarkMode));
                ChangeWindowSkinTo();
            }
        }

        /// <summary>
        /// The localized label is joined directly to the version string, with no separator added
        /// here.
        /// </summary>
        public string Version => Localize.Version + AppInfoProvider.Instance.Version;

        public string AppName
        {
            get => _appName;
            // The setter raises no change notification; GetCurrentLicenseTier raises it once it
            // has set the value.
            private set => _appName = value;
        }

        /// <summary>
        /// Each read builds a new DelegateCommand instance.
        /// </summary>
        public ICommand OpenSettingsCommand => new DelegateCommand(HandleOpenSettingsCommand);

        public ICommand OpenAboutCommand => new DelegateCommand(OnOpenAbout);

        public ICommand ReportBugCommand => new DelegateCommand(OnReportBug);

        public ICommand SetLightThemeCommand => new DelegateCommand(HandleSetLightThemeCommand);

        public ICommand SetDarkThemeCommand => new DelegateCommand(HandleSetDarkThemeCommand);

        private void OnReportBug()
        {
            ReportBugDialogViewModel dialog = new ReportBugDialogViewModel().BuildUp<ReportBugDialogViewModel>();
            SubDialogOverlay.GetGlobalOverlay().ShowDialog(new TitledDialogViewModel(dialog));
            IsOpen = false;
        }

        private void OnOpenAbout()
        {
            AboutDialogViewModel dialog = new AboutDialogViewModel().BuildUp<AboutDialogViewModel>();
            SubDialogOverlay.GetGlobalOverlay().ShowDialog(dialog);
            IsOpen = false;
        }

        private void UpdateState()
        {
            var overlay = PopupService.GetOverlay();

            // The view is built only once. After this block _view is non-null, so the overlay add
            // and the ClosedAll subscription also happen only once. It starts collapsed and is
            // pinned top-right, 270 units in from the right edge.
            if (_view == null)
            {
                _view = new SettingsPopupChromeView
                {
                    Visibility = Visibility.Collapsed,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 15, 270, 0),
                    DataContext = this
                };

                overlay.Add(_view);
                PopupService.GetOverlay().ClosedAll += PopupOverlayOnClosedAll;
            }

            if (IsOpen)
            {
                // Other overlay content is hidden first, with this view passed as the one to leave
                // alone, and then this view and the closing border are shown.
                overlay.HideAll(_view);
                _view.Visibility = Visibility.Visible;
                overlay.ShowClosingBorder();
            }
            else
            {
                // Hidden keeps the view's layout space, unlike the initial Collapsed.
                _view.Visibility = Visibility.Hidden;
                overlay.HideClosingBorder();
            }

            // Both theme flags are re-raised because the skin may have changed while the popup was
            // closed.
            RaisePropertyChanged(() => IsDarkMode);
            RaisePropertyChanged(() => IsLightMode);
            // This call is not awaited, so AppName updates later, when the lookup finishes.
            GetCurrentLicenseTier();

        }

        private void PopupOverlayOnClosedAll(object sender, UIElement e)
        {
            // A ClosedAll call that passes this view does not close the popup; any other element
            // closes it.
            if (e == _view)
            {
                return;
            }

            IsOpen = false;
        }

        private void HandleOpenSettingsCommand()
        {
            TriggerService.Push(new ShowSettingsPageNotification());
            IsOpen = false;
        }

        private void ChangeWindowSkinTo() => AppSkin.Current.ChangeSkin(IsDarkMode ? AppSkin.DarkModeSkin : AppSkin.LightModeSkin);

        /// <summary>
        /// Used by the theme commands. It applies the requested skin directly and raises both
        /// flags.
        /// </summary>
        private void ChangeWindowSkinTo(bool isDark)
        {
            AppSkin.Current.ChangeSkin(isDark ? AppSkin.DarkModeSkin : AppSkin.LightModeSkin);
            RaisePropertyChanged(() => IsDarkMode);
            RaisePropertyChanged(() => IsLightMode);
        }

        public void OnBuiltUp()
        {
            // Starts the license lookup without awaiting it, so AppName may still be null just
            // after build-up.
            GetCurrentLicenseTier();
        }

        private async Task GetCurrentLicenseTier()
        {
            try
            {
                var tier = await this.LicensingService.GetInfo();
                // A null result gives the bare name, a result gives the name plus its tier, and
                // any exception gives the name plus the localized trial label.
                if (tier == null)
                {
                    AppName = "DalmeLio";
                }
                else
                {
                    this.AppName = "DalmeLio " + tier.Tier;
                }
            }
            catch (Exception)
            {
                this.AppName = "DalmeLio " + Localize.Trial;
            }

            RaisePropertyChanged(()=>this.AppName);
        }

        private void HandleSetLightThemeCommand()
        {
            ChangeWindowSkinTo(false);
        }

        private void HandleSetDarkThemeCommand()
        {
            ChangeWindowSkinTo(true);
        }
    }
}
