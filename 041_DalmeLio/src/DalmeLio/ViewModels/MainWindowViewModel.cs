/*
 * View model for the tabbed main window: it keeps the window's size, position, maximized state and
 * tray option in the common settings, builds the main and tray menus, and routes requests from the
 * trigger service, window messages, hotkeys and the messenger into tabs and dialogs. Start-up runs
 * in stages: OnMainWindowLoaded shows an initialization dialog; InitMainWindow fills the services,
 * opens the start page and starts SubscribeToNotificationsAsync on the thread pool; after a
 * one-second delay that method runs SetupMainWindow on the UI thread to hook messages, hotkeys,
 * Ctrl+K and the menu. Tabs are opened and selected through TabsControlManager.Instance. Closing
 * passes through ShouldCancelClosingAsync (transfer and backup warnings) before OnMainWindowClosed
 * shuts the application down.
 */
using ContainerExtensions = DalmeLio.Core.Misc.ContainerExtensions;
using App.Views;
using Autofac;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;
using NeatView.Views;
using RalroRel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.Backup.Dialogs;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Browser.Notifications;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.ViewModels.Notifications;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Dialogs.ViewModels.Wizards;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using DalmeLio.Misc;
using DalmeLio.Models;
using DalmeLio.Models.Backup;
using DalmeLio.Models.CommandLineVerbs;
using DalmeLio.Requests.Extensions;
using DalmeLio.Requests.Notifications;
using DalmeLio.Requests.Notifications.Files;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using DalmeLio.Transfers.GUI.ViewModels;
using DalmeLio.ViewModels.Backup;
using DalmeLio.ViewModels.Browser;
using DalmeLio.ViewModels.Chrome;
using DalmeLio.ViewModels.Settings;
using Microsoft.Extensions.Logging;
using MenuItem = NeatView.Misc.MenuItem;
using ToastType = Notifications.Wpf.NotificationType;
using BellNotificationType = DalmeLio.Models.Notifications.NotificationType;

namespace DalmeLio.ViewModels
{
    public partial class MainWindowViewModel : TabbedWindowViewModel
    {
        /// <summary>
        /// Win32 WM_DEVICECHANGE; the two values below are the device-arrival and
        /// device-removal-complete codes carried in its WParam, which OnWindowMessage turns into
        /// DeviceConnect pushes.
        /// </summary>
        private const int WM_DEVICE_CHANGE = 0x0219;
        private const int DEVICE_PLUGGED = 0x8000;
        private const int DEVICE_UNPLUGGED = 0x8004;

        /// <summary>
        /// Launch options; they decide the start page in OpenStartupPage and GetStartupItem, and
        /// whether SetupMainWindow posts the bad-shortcut warning.
        /// </summary>
        private readonly BrowseVerb m_options;
        /// <summary>
        /// Fetched once in the constructor; the geometry and tray properties read and write this
        /// same object, and OnSkinChanged stores the skin on it.
        /// </summary>
        private readonly SettingsCommon m_settings;
        /// <summary>
        /// Replaced with a new collection on every BuildMainMenu call and null until the first
        /// build; MainMenuItems hands it to the view.
        /// </summary>
        private ObservableCollection<MenuItem> m_mainMenuItems;
        /// <summary>
        /// Set when the command palette is shown and cleared by OnCommandPaletteClosed, so only one
        /// palette is open at a time.
        /// </summary>
        private bool m_isCommandPaletteOpen;
        /// <summary>
        /// The service properties below have public setters; InitMainWindow passes this instance to
        /// ContainerExtensions.BuildUp before it first uses TriggerService, so code that uses them
        /// runs after that call.
        /// </summary>
        private ITriggerService m_triggerService;
        private ILogger<MainWindowViewModel> m_logger;
        private ILicensingService m_licensingService;
        private ISettingsService m_settingsService;
        private IBackupRequestsService m_backupRequestsService;
        private IAppInfoService m_appInfoService;
        private NotificationsViewModel m_notifications;
        private SettingsPopupChromeVm m_settingsPopupChromeVm;

        /// <summary>
        /// MainWindowIsMaximized is read as three states: true maximizes the window, null (never
        /// saved) centers it on screen, and false leaves placement to the saved Top and Left.
        /// </summary>
        public MainWindowViewModel(BrowseVerb options, TabbedWindow window)
        {
            m_options = options;
            m_settings = SettingsProvider.Instance.GetSettings<SettingsCommon>();

            if (m_settings.MainWindowIsMaximized == true)
            {
                window.WindowState = WindowState.Maximized;
            }
            else if (m_settings.MainWindowIsMaximized == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // The handler captures the window passed in, so OnWindowStateChanged always receives
            // this constructor's window.
            window.StateChanged += (sender, args) => OnWindowStateChanged(window);
        }

        public override IEnumerable MainMenuItems
        {
            get => m_mainMenuItems;
            // The menu cannot be assigned from outside; it is changed only by BuildMainMenu, which
            // raises the change notification itself.
            set => throw new NotSupportedException();
        }

        public override string AppName => StringTable.Lookup(807476076);

        public ITriggerService TriggerService { get => m_triggerService; set => m_triggerService = value; }
        public ILogger<MainWindowViewModel> Logger { get => m_logger; set => m_logger = value; }
        public ILicensingService LicensingService { get => m_licensingService; set => m_licensingService = value; }
        public ISettingsService SettingsService { get => m_settingsService; set => m_settingsService = value; }
        public IBackupRequestsService BackupRequestsService { get => m_backupRequestsService; set => m_backupRequestsService = value; }
        public IAppInfoService AppInfoService { get => m_appInfoService; set => m_appInfoService = value; }
        public NotificationsViewModel Notifications { get => m_notifications; private set => m_notifications = value; }
        public SettingsPopupChromeVm SettingsPopupChromeVm { get => m_settingsPopupChromeVm; private set => m_settingsPopupChromeVm = value; }

        /// <summary>
        /// Icon and TrayIcon build a new image from the same resource key on each read.
        /// </summary>
        public override BitmapFrame Icon => BitmapFrame.Create(new Uri(StringTable.Lookup(807485287)));

        public override ImageSource TrayIcon => new BitmapImage(new Uri(StringTable.Lookup(807485287)));

        /// <summary>
        /// A new context menu, with new commands, is built each time the property is read.
        /// </summary>
        public override System.Windows.Controls.ContextMenu TrayContextMenu => CreateTrayContextMenu();
        
        public override BitmapImage Logo => new BitmapImage(new Uri(StringTable.Lookup(807485345)));

        private ICommand CreateAddAccountCommand()
        {
            return new DelegateCommand(ShowAddNewAccountDialog);
        }

        /// <summary>
        /// Each read gives a new command; its Type parameter is the settings section to select, and
        /// null opens settings without choosing a section.
        /// </summary>
        public ICommand ShowSettingsPageCommand => new DelegateCommand<Type>(OpenSettingsPage);

        private ICommand CreateShutdownActionCommand()
        {
            return new DelegateCommand(ShutdownAction);
        }

        private ICommand CreateCloseCommand()
        {
            return new DelegateCommand(Close);
        }

        private ICommand CreateShowWindowCommand()
        {
            return new DelegateCommand(ShowWindow);
        }

        private ICommand CreateCommandPaletteCommand()
        {
            return new DelegateCommand(ShowCommandPalette);
        }

        private ICommand CreateAboutCommand()
        {
            return new DelegateCommand(ShowAboutDialog);
        }

        private ICommand CreateHelpCommand()
        {
            return new DelegateCommand(OpenHelp);
        }

        private ICommand CreateSupportCommand()
        {
            return new DelegateCommand(OpenSupport);
        }

        public override double Width
        {
            // Unsaved values fall back to defaults: 1320 by 725 at (0, 0). Setters write straight
            // into the common settings object, so the next launch reads what was last set.
            get => m_settings.MainWindowWidth ?? 1320;
            set => m_settings.MainWindowWidth = value;
        }

        public override double Height
        {
            get => m_settings.MainWindowHeight ?? 725;
            set => m_settings.MainWindowHeight = value;
        }

        public override double Top
        {
            get => m_settings.MainWindowTop ?? 0;
            set => m_settings.MainWindowTop = value;
        }

        public override double Left
        {
            get => m_settings.MainWindowLeft ?? 0;
            set => m_settings.MainWindowLeft = value;
        }

        public override bool IsMaximized
        {
            // Reads null as false, while the constructor treats null as "never saved" and centers
            // the window.
            get => m_settings.MainWindowIsMaximized ?? false;
            set => m_settings.MainWindowIsMaximized = value;
        }

        public override bool CloseToTray
        {
            get => m_settings.MinimizeToTray ?? false;
            set => m_settings.MinimizeToTray = value;
        }

        /// <summary>
        /// The order is add account, the shutdown action, settings, support, the optional license
        /// item, help, about and close. m_mainMenuItems is replaced before the await, so the getter
        /// can return a half-filled collection until RaisePropertyChanged at the end tells bindings
        /// about the new list.
        /// </summary>
        private async Task BuildMainMenu()
        {
            m_mainMenuItems = new ObservableCollection<MenuItem>();
            m_mainMenuItems.Add(MenuItemFactory.Create(Loc.Get(StringTable.Lookup(807483491)).ToUpper(), CreateAddAccountCommand(), FlatIcon.Get(StringTable.Lookup(807469127))));
            m_mainMenuItems.Add(MenuItemFactory.Create(Loc.Get(StringTable.Lookup(807483459)).ToUpper(), CreateShutdownActionCommand(), FlatIcon.Get(StringTable.Lookup(807483480))));
            m_mainMenuItems.Add(MenuItemFactory.Create(Loc.Get(StringTable.Lookup(807483558)).ToUpper(), ShowSettingsPageCommand, FlatIcon.Get(StringTable.Lookup(807483524))));
            m_mainMenuItems.Add(MenuItemFactory.Create(Loc.Get(StringTable.Lookup(807483543)).ToUpper(), CreateSupportCommand(), FlatIcon.Get(StringTable.Lookup(807483638))));

            // Resolved between support and help so that the license item, when present, sits in
            // that place.
            var licenseItem = await CreateLicenseMenuItem();
            
            if (licenseItem != null)
            {
                licenseItem.IsHighlightedItem = true;
                m_mainMenuItems.Add(licenseItem);
            }

            // This title is used as looked up, without Loc.Get and without upper-casing.
            m_mainMenuItems.Add(MenuItemFactory.Create(StringTable.Lookup(807483594), CreateHelpCommand(), FlatIcon.Get(StringTable.Lookup(807483606))));
            m_mainMenuItems.Add(MenuItemFactory.Create(Loc.Get(StringTable.Lookup(807485233)).ToUpper(), CreateAboutCommand()));
            m_mainMenuItems.Add(MenuItemFactory.Create(Loc.Get(StringTable.Lookup(807485196)).ToUpper(), CreateCloseCommand()));
            // Needed because the collection object was replaced; bindings to the old instance
            // would not otherwise see it.
            RaisePropertyChanged(() => MainMenuItems);
        }

        /// <summary>
        /// Returns an item only for a trial whose RemainingDays is at least 0. A trial with 0 days
        /// left still shows "0", and a null RemainingDays fails the comparison, so no item is made.
        /// Any exception also gives null, and the menu is built without the item.
        /// </summary>
        private async Task<MenuItem> CreateLicenseMenuItem()
        {
            try
            {
                var license = await LicensingService.GetInfo();

                if (license != null && license.IsTrial && license.RemainingDays >= 0)
                {
                    var title = Loc.Get(StringTable.Lookup(807483903), new object[] { license.RemainingDays.Value.ToString() }).ToUpper();
                    // The Type argument is passed to ShowSettingsPageCommand, so this item opens
                    // the settings tab at the license section.
                    return MenuItemFactory.Create(title, ShowSettingsPageCommand, FlatIcon.Get(StringTable.Lookup(807483866)), typeof(LicenseSettingsVm));
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        private System.Windows.Controls.ContextMenu CreateTrayContextMenu()
        {
            return new System.Windows.Controls.ContextMenu
            {
                Items =
                {
                    MenuItemFactory.Create(Loc.Get(StringTable.Lookup(807470979)), CreateShowWindowCommand()),
                    MenuItemFactory.CreateSeparator(),
                    MenuItemFactory.Create(Loc.Get(StringTable.Lookup(807485427)), CreateCloseCommand())
                }
            };
        }

        /// <summary>
        /// The wizard context is shared by the first wizard page and the dialog; after the dialog's
        /// task finishes, ServiceAccount on that context holds the account the wizard produced, if
        /// any.
        /// </summary>
        private async void ShowAddNewAccountDialog()
        {
            var context = new AddAccountWizardContext();
            context.WizardDialog = new WizardViewModel(ContainerExtensions.BuildUp(new AccountSelectionPageViewModel(context)));

            var dialog = new WizardDialogViewModel(context);
            await GuiUtils.GetRootDialog(Application.Current).ShowDialog(dialog, false, null, true, false, new Thickness(0, 32, 0, 32));

            OnAccountAdded(context.ServiceAccount);
        }

        /// <summary>
        /// Shows the success toast only for an account that is non-null and also listed in
        /// AccountsProvider, so a wizard that ended without adding one shows nothing.
        /// </summary>
        private void OnAccountAdded(AccountBase account)
        {
            if (account == null || !AccountsProvider.Instance.Accounts.Contains(account))
            {
                return;
            }

            // Falls back to the provider's display name when the account title is null, empty or
            // whitespace.
            var title = !string.IsNullOrWhiteSpace(account.Title) ? account.Title : account.ProviderDisplayName;
            var toast = Notification.Create(
                Loc.Get(StringTable.Lookup(807485385)),
                Loc.Get(StringTable.Lookup(807484972), new object[] { title }),
                ToastType.Success,
                null,
                false,
                null,
                true);

            ((IComponentContext)ContainerService.GetContainer()).Resolve<IPopupNotificationService>().ShowAsync(toast);
        }

        /// <summary>
        /// Finds the folder to show: the item itself if it is a directory, otherwise its parent
        /// looked up by path. An existing tab that shows that folder is selected and, for a file,
        /// opens the file; otherwise a new browser tab is opened with the folder and file. Any
        /// exception shows a generic error dialog.
        /// </summary>
        private void OnRaiseFileOpen(RaiseFileOpenNotification notification)
        {
            try
            {
                var item = BrowserItem.Create(notification.File);
                BrowserItemViewModel browserItem = null;

                if (item.IsDirectory)
                {
                    browserItem = item;
                }
                else
                {
                    var parent = ConnectionManagerProvider.GetConnectionManager(item.Account).GetItemByPath(CommonHelper.GetParent(item.FullName), true);
                    browserItem = BrowserItem.Create(parent);
                }

                // The parent lookup can yield no item; then nothing is opened.
                if (browserItem == null)
                {
                    return;
                }

                // Looks through the chrome tabs for the first one whose browser shows the same
                // folder, as ShowsBrowserItem decides.
                var openTab = TabControl.Items
                    .OfType<ChromeTabItem>()
                    .Where(ChromeTabFilter)
                    .Select(ChromeTabSelector)
                    .FirstOrDefault(pair => ShowsBrowserItem(pair, browserItem));

                if (openTab != null)
                {
                    var browser = openTab.Browser;
                    TabControl.SelectedItem = openTab.Second();

                    // For a folder, selecting the tab is enough; only a file is opened inside the
                    // browser.
                    if (!item.IsDirectory)
                    {
                        browser.OnOpenFile(item);
                    }
                }
                else
                {
                    // The file is passed only when the target was a file, so a folder request
                    // opens a plain browser tab.
                    var browser = ContainerExtensions.BuildUp(new CloudBrowserViewModel(browserItem, !item.IsDirectory ? item : null));
                    TabControl.TabsControlManager.Open(browser, null, true);
                }
            }
            catch (Exception)
            {
                GuiUtils.GetRootDialog(Application.Current).ShowDialog(DialogsUtil.Error(null, null), false, null, true, false, default(Thickness));
            }
        }

        /// <summary>
        /// Requests without a folder are dropped; OpenFolder is run on the UI thread, so this
        /// handler can be called from any thread.
        /// </summary>
        private void OnRaiseFolderOpen(RaiseFolderOpenNotification notification)
        {
            if (notification.Folder == null)
            {
                return;
            }

            GuiUtils.Invoke(() => OpenFolder(notification), true);
        }

        /// <summary>
        /// Failures while releasing the hotkeys or disposing the message window are ignored so that
        /// Shutdown still runs; if Shutdown throws, the error is logged and the process exits with
        /// code 0.
        /// </summary>
        protected override void OnMainWindowClosed()
        {
            try
            {
                try
                {
                    HotkeyManager.Shutdown();
                    ((CustomChromeWindow)Window)?.MsgWnd?.Dispose();
                }
                catch
                {
                }

                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, StringTable.Lookup(807484942));
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// The Closed handler is attached before the dialog is shown, so the close is always seen.
        /// ShowStaticDialog is called with ?., so a null overlay means no dialog and no close
        /// handler call.
        /// </summary>
        protected override void OnMainWindowLoaded(RoutedEventArgs obj)
        {
            var dialogsOverlay = SubDialogOverlay.GetDialogsOverlay();
            var subDialogOverlay = dialogsOverlay.Create();
            var initializationDlg = new InitializationDialogViewModel(this);
            initializationDlg.Closed += (sender, args) => OnInitializationDialogClosed(subDialogOverlay);
            subDialogOverlay?.ShowStaticDialog(initializationDlg, true, null);
        }

        /// <summary>
        /// Order matters: BuildUp supplies TriggerService and the other services, and SetControl
        /// must bind the tab control before OpenStartupPage opens tabs through
        /// TabsControlManager.Instance. Neither the start page nor the subscriptions are awaited,
        /// and FullUiInitialized is pushed at once, possibly before the handlers are registered.
        /// The returned task is already complete.
        /// </summary>
        public Task InitMainWindow(InitializationDialogViewModel initializationDlg)
        {            
            ContainerExtensions.BuildUp(this);
            TabsControlManager.Instance.SetControl(TabControl);
            OpenStartupPage();
            Task.Run(() => SubscribeToNotificationsAsync());
            TriggerService.Push(new FullUiInitialized());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Precedence: an explicit PageToOpen wins; otherwise the startup item is resolved. With no
        /// item and no target in the options, the backup tab opens. Otherwise a browser tab opens,
        /// even with a null item when a target was given but could not be resolved, followed by the
        /// add-account dialog, the share settings page, or the update notice.
        /// </summary>
        private async Task OpenStartupPage()
        {
            if (m_options.PageToOpen != null)
            {
                OpenDialog(ContainerExtensions.BuildUp(m_options.PageToOpen));
                return;
            }

            var startupItem = await GetStartupItem();

            if (startupItem == null && BrowseVerbExtensions.HasNoTarget(m_options))
            {
                // Only this start path and the browser path below check for an update notice; a
                // PageToOpen start skips it.
                OpenDialog(BackupTab.Create((List<BackupItem>)null));
                ShowUpdateDetailsIfUpdated();
                return;
            }

            var browser = ContainerExtensions.BuildUp(new CloudBrowserViewModel(startupItem, null));
            OpenDialog(browser);

            if (m_options.OpenAddStorageDialog)
            {
                ShowAddNewAccountDialog();
            }
            else if (m_options.SettingsPageToOpen == StringTable.Lookup(807483415))
            {
                OpenSettingsPage(typeof(ShareSettingsPageViewModel));
            }
            else
            {
                ShowUpdateDetailsIfUpdated();
            }
        }

        /// <summary>
        /// Awaiting a completed task does not yield, so the tab is opened before this method
        /// returns, even when callers do not await it.
        /// </summary>
        private async Task OpenDialog(DialogViewModel dialog)
        {
            await Task.CompletedTask;
            TabsControlManager.Instance.Open(dialog, null, true);
        }

        /// <summary>
        /// Keeps one backup tab: an open one is selected, otherwise a new one is created.
        /// </summary>
        private void OpenBackupPage()
        {
            if (TabsControlManager.Instance.IsOpen(typeof(BackupPageVm)))
            {
                TabsControlManager.Instance.Select(typeof(BackupPageVm));
                return;
            }

            TabsControlManager.Instance.Open(BackupTab.Create((List<BackupItem>)null), null, true);
        }

        /// <summary>
        /// Runs on the thread pool through Task.Run, so handlers that touch the UI marshal through
        /// GuiUtils.Invoke themselves. The one-second delay puts the notification and
        /// settings-popup view models and SetupMainWindow after the first page is up.
        /// </summary>
        private async Task SubscribeToNotificationsAsync()
        {
            AppSkin.Current.SkinChanged += OnSkinChanged;
            TriggerService.Subscribe<OpenAddNewStorageDialog>(this, OnOpenAddNewStorageDialog);
            TriggerService.Subscribe<RaiseFileOpenNotification>(this, OnRaiseFileOpen);
            TriggerService.Subscribe<RaiseFolderOpenNotification>(this, OnRaiseFolderOpen);
            TriggerService.Subscribe<LicenseActivatedNotification>(this, OnLicenseActivated);
            TriggerService.Subscribe<InvalidLicenseNotification>(this, OnInvalidLicense);
            TriggerService.Subscribe<TrialExpiredNotification>(this, OnTrialExpired);
            TriggerService.Subscribe<ShowSettingsPageNotification>(this, OnShowSettingsPage);
            TriggerService.Subscribe<OpenBackupDialogNotification>(this, OnOpenBackupDialog);
            // Changing the hotkey setting re-syncs the Start menu shortcut with the stored global
            // hotkey.
            TriggerService.Subscribe<HotkeyChanged>(this, _ => SyncStartMenuShortcutHotkey());
            // The command palette's recent files, favorites and storages.
            TriggerService.Subscribe<NavigateToFileNotification>(this, n => GuiUtils.Invoke(() => OnRaiseFileOpen(new RaiseFileOpenNotification { File = n.File }), true));
            // No Invoke wrapper here, because OnRaiseFolderOpen already marshals to the UI thread.
            TriggerService.Subscribe<NavigateToFolderNotification>(this, n => OnRaiseFolderOpen(new RaiseFolderOpenNotification { Folder = n.Folder }));
            TabsControlManager.Instance.NewTabClicked += OnNewTabClicked;
            // The local HTTP server's /showwindow (WindowHttpController) sends this message.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this, message =>
            {
                // Exact, case-sensitive match on the notification text; other messages are
                // ignored.
                if (message.Notification == "ShowWindow")
                    ShowWindow();
            });
            JumpListSetup.CreateJumpListAsync();

            await Task.Delay(1000);

            Notifications = ContainerExtensions.BuildUp(new NotificationsViewModel());
            SettingsPopupChromeVm = ContainerExtensions.BuildUp(new SettingsPopupChromeVm());

            // SetupMainWindow touches the window and its message hook, so it must run on the UI
            // thread.
            GuiUtils.Invoke(SetupMainWindow, true);

            var clipboardWatcher = new ClipboardWatcher();
        }

        /// <summary>
        /// Needs the main window to be a CustomChromeWindow; without a message window no hotkeys
        /// are set up. The global open hotkey is registered under the same lookup key that
        /// OnHotkeyAction compares, and the Start menu shortcut sync runs in the background.
        /// </summary>
        private void StartHotkeys()
        {
            var ownedWindow = Application.Current.MainWindow as CustomChromeWindow;
            var msgWnd = ownedWindow.MsgWnd;
            if (msgWnd == null)
            {
                return;
            }

            HotkeyManager.Initialize(msgWnd);
            msgWnd.HotkeyAction += OnHotkeyAction;
            HotkeyManager.RegisterHotKey(StringTable.Lookup(807485030), SettingsService.GetSettings<SettingsCommon>().GlobalOpenHotKey);

            Task.Run(SyncStartMenuShortcutHotkey);
        }

        private void AddKeyBindings()
        {
            // Ctrl+K opens the command palette from anywhere in the main window.
            Window.InputBindings.Add(new KeyBinding(CreateCommandPaletteCommand(), Key.K, ModifierKeys.Control));
        }

        /// <summary>
        /// The open flag is set only after an overlay is found, so a missing overlay leaves the
        /// palette closeable later; presses while it is open are ignored.
        /// </summary>
        private void ShowCommandPalette()
        {
            if (m_isCommandPaletteOpen)
            {
                return;
            }

            var subDialogOverlay = GetSubDialogOverlay();
            if (subDialogOverlay == null)
            {
                return;
            }

            m_isCommandPaletteOpen = true;
            var commandPalette = ContainerExtensions.BuildUp(new CommandPaletteViewModel());
            commandPalette.Closed += OnCommandPaletteClosed;
            subDialogOverlay.ShowDialog(commandPalette, false, null, true, false, default(Thickness));
        }

        private void RegisterWindowMessages()
        {
            // The same message ids are compared in OnCustomMessage, so both places must stay in
            // sync. The last four hand a later launch's page or files to this window (see the launch
            // handlers).
            WindowProcUtil.RegisterCustomMessages(new[] { StringTable.Lookup(807473103), StringTable.Lookup(807485044), "screenrecord", "screenshot", "notes", StringTable.Lookup(-1905616265) });

            // Handlers are attached only when the main window is a CustomChromeWindow.
            // CustomMessage adds a handler, while MsgHandler is a single slot that this assignment
            // replaces.
            var chromeWindow = Application.Current.MainWindow as CustomChromeWindow;
            if (chromeWindow != null)
            {
                chromeWindow.MsgWnd.CustomMessage += OnCustomMessage;
                chromeWindow.MsgWnd.MsgHandler = OnWindowMessage;
            }
        }

        /// <summary>
        /// Only device-change messages with the arrival or removal code are acted on; all other
        /// messages and WParam values are ignored.
        /// </summary>
        private void OnWindowMessage(System.Windows.Forms.Message msg)
        {
            if (msg.Msg == WM_DEVICE_CHANGE)
            {
                switch (msg.WParam.ToInt32())
                {
                    case DEVICE_PLUGGED:
                    {
                        TriggerService.Push(new DeviceConnect());
                        break;
                    }
                    case DEVICE_UNPLUGGED:
                    {
                        // Removal is sent as the same DeviceConnect type with IsDisconnect set, so
                        // subscribers tell the two apart by that flag.
                        TriggerService.Push(new DeviceConnect() { IsDisconnect = true });
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the registered message id: a full-UI start runs on the UI thread, an
        /// explorer transfer starts on the calling thread, a share request opens the quick-share
        /// dialog, and the page ids open a tab. The data context is taken when the message arrives.
        /// </summary>
        private void OnCustomMessage(object sender, CustomMessageArgs e)
        {
            var currentDataContext = Window.DataContext as TabbedWindowViewModel;
            if (e.MessageId == StringTable.Lookup(807473103))
            {
                GuiUtils.Invoke(() => OnFullUiStartupMessage(currentDataContext), true);
                return;
            }

            if (e.MessageId == StringTable.Lookup(807485044))
            {
                WinExplorerTransfer.Instance.Start(e.Parameter);
                return;
            }

            if (e.MessageId == StringTable.Lookup(-1905616265))
            {
                // A later share launch hands over its files, one per line (ShareVerbHandler).
                var files = (e.Parameter ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
                // The dialog is shown before ShowWindow, so it is already in place when the window
                // comes to the front.
                GuiUtils.Invoke(() => { GetSubDialogOverlay().ShowDialog(DialogsUtil.AsTitleDialog(ContainerExtensions.BuildUp(new QuickShareDialogViewModel(files)), true), false, null, true, false, default(Thickness)); ShowWindow(); }, true);
                return;
            }

            // Ids not listed here give null and are ignored; the parameter is passed to the
            // screen-recording and screenshot pages.
            DialogViewModel page = e.MessageId switch
            {
                "screenrecord" => new ScreenRecordingPageViewModel(e.Parameter),
                "screenshot" => new ScreenshotPageViewModel(e.Parameter),
                "notes" => new DalmeLio.ViewModels.Notes.NotesPageViewModel(),
                _ => null
            };
            if (page != null)
            {
                // BuildUp fills the page's services before it is opened as a tab.
                GuiUtils.Invoke(() => { OpenDialog(ContainerExtensions.BuildUp(page)); ShowWindow(); }, true);
            }
        }

        /// <summary>
        /// The stored LastUsedVersion is always replaced with the running version. A stored null
        /// (first run) does not count as an update, so the notice shows only when a stored version
        /// A differs from the running version B.
        /// </summary>
        private async Task ShowUpdateDetailsIfUpdated()
        {
            var settings = SettingsService.GetSettings<SettingsCommon>();
            var version = AppInfoProvider.Instance.Version;
            var wasUpdated = settings.LastUsedVersion != null && settings.LastUsedVersion != version;
            settings.LastUsedVersion = version;

            if (!wasUpdated)
            {
                return;
            }

            TriggerNotificationExtensions.SendBellNotification(TriggerService, BellNotificationType.Information, Loc.Get(StringTable.Lookup(807483759)), Loc.Get(StringTable.Lookup(807483741)));

            // The bell notification is always sent on update; the online details page depends on
            // this setting.
            if (!settings.ShowUpdateDetails)
            {
                return;
            }

            try
            {
                // The request address is a looked-up prefix followed by the running version.
                var client = new HttpClient(StringTable.Lookup(807483786) + version, StringTable.Lookup(807476879));
                await client.GetResponseAsync(true);

                var urlSetting = CommonHelper.ParseJsonObject<UrlSetting>(client.ResponseText);
                // The returned address is opened in the default browser only if it is non-empty
                // and IsWebUrl accepts it; any failure in the request or parsing is ignored.
                if (!string.IsNullOrEmpty(urlSetting.Url) && IsWebUrl(urlSetting.Url))
                {
                    Process.Start(new ProcessStartInfo(urlSetting.Url) { UseShellExecute = true });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accepts only absolute http or https URIs; a relative path or any other scheme returns
        /// false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Checks the options in order: a saved folder shortcut (with an error dialog and null when
        /// it is not found), a local folder path, a local file's containing folder, then the
        /// create-document folder. With none of these, or if any step throws, the result is null.
        /// </summary>
        private async Task<BrowserItemViewModel> GetStartupItem()
        {
            try
            {                
                if (!string.IsNullOrEmpty(m_options.FolderId))
                {
                    var folder = SettingsService.GetSettings<SettingsShortcuts>().GetFolder(m_options.FolderId, m_options.AccountId);

                    if (folder == null)
                    {
                        await GetSubDialogOverlay().ShowDialog(DialogsUtil.Error(Loc.Get(StringTable.Lookup(807483444)), null), false, null, true, false, default(Thickness));

                        return null;
                    }

                    return BrowserItem.Create(folder);
                }

                if (BrowseVerbExtensions.LocalPathIsFolder(m_options))
                {
                    return BrowseVerbExtensions.GetItemByPathTrimmed(AccountsProvider.Instance, m_options.LocalPath);
                }

                if (BrowseVerbExtensions.LocalPathIsFile(m_options))
                {
                    // For a file, the browser opens on its containing directory.
                    var parentPath = System.IO.Path.GetDirectoryName(m_options.LocalPath);
                    return BrowseVerbExtensions.GetItemByPathTrimmed(AccountsProvider.Instance, parentPath);
                }
                
                if (BrowseVerbExtensions.CreateDocumentFolderExists(m_options))
                {
                    return BrowseVerbExtensions.GetItemByPathTrimmed(AccountsProvider.Instance, m_options.CreateDocumentAt);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// The rebuild is not awaited; the menu is swapped in when the license check finishes.
        /// </summary>
        private void UpdateMainMenu()
        {
            BuildMainMenu();
        }

        private void ShowTrialExpired()
        {
            GuiUtils.Invoke(ShowTrialExpiredDialog, true);
        }

        private void OnInvalidLicense(InvalidLicenseNotification notification)
        {
            GuiUtils.Invoke(() => ShowInvalidLicenseDialog(notification), true);
        }

        private void ShowAboutDialog()
        {
            GetSubDialogOverlay().ShowDialog(ContainerExtensions.BuildUp(new AboutDialogViewModel()), false, null, true, false, default(Thickness));
        }

        private void OpenHelp()
        {
            try
            {
                Process.Start(new ProcessStartInfo(StringTable.Lookup(807485001)) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, StringTable.Lookup(807485109));
            }
        }

        private void OpenSupport()
        {
            try
            {
                Process.Start(new ProcessStartInfo(ServiceEndpoints.BaseUrl + StringTable.Lookup(807485070)) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, StringTable.Lookup(807485087));
            }
        }

        /// <summary>
        /// Lower-cases the key before comparing, so the match does not depend on the caller's case.
        /// A null or unknown key gives null, which OpenSettingsPage treats as opening settings
        /// without choosing a section.
        /// </summary>
        private static Type GetSettingsPageType(string pageKey)
        {
            var key = pageKey?.ToLowerInvariant();

            if (key == StringTable.Lookup(807485172))
            {
                return typeof(DalmeLio.ViewModels.Settings.Email.EmailSettingsVm);
            }

            if (key == StringTable.Lookup(807483415))
            {
                return typeof(ShareSettingsPageViewModel);
            }

            return null;
        }

        /// <summary>
        /// Keeps one settings tab: an open one is selected, otherwise a new one is opened. The
        /// section is chosen only after WaitUntilLoaded, since the settings view must be loaded
        /// before SelectSection.
        /// </summary>
        private async void OpenSettingsPage(Type type)
        {
            SettingsDialogViewModel settings = null;

            if (TabsControlManager.Instance.IsOpen(typeof(SettingsDialogViewModel)))
            {
                settings = TabsControlManager.Instance.Select(typeof(SettingsDialogViewModel)) as SettingsDialogViewModel;
            }
            else
            {
                settings = new SettingsDialogViewModel();
                OpenDialog(settings);
            }

            if (type != null && settings != null)
            {
                await settings.WaitUntilLoaded();
                settings.SelectSection(type);
            }
        }

        /// <summary>
        /// An open tab of the type is selected; otherwise one is created through its parameterless
        /// constructor, has its services filled by BuildUp and is opened. Any exception is logged
        /// and gives null.
        /// </summary>
        private DialogViewModel OpenOrSelectDialog(Type type)
        {
            try
            {
                if (TabsControlManager.Instance.IsOpen(type))
                {
                    return TabsControlManager.Instance.Select(type) as DialogViewModel;
                }

                var dialog = ContainerExtensions.BuildUp(Activator.CreateInstance(type)) as DialogViewModel;

                OpenDialog(dialog);

                return dialog;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, StringTable.Lookup(807485120));
            }

            return null;
        }

        /// <summary>
        /// Null when the main window is not a TabbedWindow; the callers that use the result
        /// directly rely on it being one.
        /// </summary>
        private SubDialogOverlay GetSubDialogOverlay()
        {
            return (Application.Current.MainWindow as TabbedWindow)?.SubDialogOverlay;
        }

        /// <summary>
        /// The skin is kept both on the common settings object and as a separate saved setting.
        /// </summary>
        private void OnSkinChanged(object sender, EventArgs e)
        {
            m_settings.Skin = AppSkin.Current.Skin;
            SettingsStore.SaveSetting(StringTable.Lookup(807473520), m_settings.Skin);
        }

        /// <summary>
        /// Rebuilding the menu re-reads every localized title in the new language.
        /// </summary>
        protected override void OnLanguageChanged()
        {
            BuildMainMenu();
        }

        /// <summary>
        /// Returning true cancels the close. The transfer warning takes precedence: when it is
        /// shown, the backup warning is not. In either dialog, declining cancels the close,
        /// choosing hide to tray hides the window and cancels, and confirming lets the close go on.
        /// </summary>
        protected override async Task<bool> ShouldCancelClosingAsync()
        {
            if (SettingsService.GetSettings<SettingsTransfers>().ShowWarningAboutUnfinishedTransfersOnClose && TransferDispatcher.HasActiveTransfers())
            {
                var transferWarning = ContainerExtensions.BuildUp(new ActiveTransferWarningDialogViewModel());
                await GetSubDialogOverlay().ShowDialog(DialogsUtil.AsTitleDialog(transferWarning, true), false, null, true, false, default(Thickness));
                
                if (!transferWarning.DialogResult)
                {
                    return true;
                }
            
                if (transferWarning.HideToTray)
                {
                    HideWindow();
                    return true;
                }

                return false;
            }

            var warnAboutBackups = SettingsService.GetSettings<SettingsBackup>().ShowWarningAboutScheduledBackupsOnClose;
            if (warnAboutBackups)
            {
                // The service is asked only when the setting is on, so the warning needs both the
                // setting and at least one scheduled backup.
                warnAboutBackups = await BackupRequestsService.HasScheduledBackups();
            }

            if (warnAboutBackups)
            {
                var backupWarning = ContainerExtensions.BuildUp(new ScheduledBackupsMayBeMissedWarningDialogViewModel());
                await GetSubDialogOverlay().ShowDialog(DialogsUtil.AsTitleDialog(backupWarning, true), false, null, true, false, default(Thickness));

                if (!backupWarning.DialogResult)
                {
                    return true;
                }

                if (backupWarning.HideToTray)
                {
                    HideWindow();
                    return true;
                }
            }
            
            return false;
        }

        protected override void OnMainWindowClosing(CancelEventArgs obj)
        {         
            // A close may still be held (hide to tray, the warnings): the global hotkeys are released
            // once the window has closed (OnMainWindowClosed).
            base.OnMainWindowClosing(obj);
        }

        /// <summary>
        /// Only the global open hotkey, under the same lookup key used in StartHotkeys, is handled;
        /// it brings the window to the front.
        /// </summary>
        private void OnHotkeyAction(object sender, HotkeyActionArgs e)
        {
            if (e.ActionId == StringTable.Lookup(807485030))
            {
                ShowWindow();
            }
        }

        private void OnOpenAddNewStorageDialog(OpenAddNewStorageDialog obj)
        {
            ShowAddNewAccountDialog();
        }

        private void OnLicenseActivated(LicenseActivatedNotification obj)
        {
            UpdateMainMenu();
        }

        private void OnTrialExpired(TrialExpiredNotification obj)
        {
            ShowTrialExpired();
        }

        /// <summary>
        /// An explicit page type takes precedence over the text key.
        /// </summary>
        private void OnShowSettingsPage(ShowSettingsPageNotification obj)
        {
            OpenSettingsPage(obj.Page ?? GetSettingsPageType(obj.PageKey));
        }

        private void OnOpenBackupDialog(OpenBackupDialogNotification obj)
        {
            // Trigger handlers may run off the UI thread, so the backup tab is opened through
            // GuiUtils.Invoke.
            GuiUtils.Invoke(OpenBackupPage, true);
        }

        /// <summary>
        /// The new-tab button opens or selects the backup page rather than an empty tab.
        /// </summary>
        private void OnNewTabClicked(object sender, EventArgs e)
        {
            OpenBackupPage();
        }

        /// <summary>
        /// Runs on the UI thread after the start-up delay. It assumes the main window is a
        /// CustomChromeWindow, hooks window messages before the hotkeys that share the same message
        /// window, then adds Ctrl+K, builds the menu without waiting for it, and sets the menu
        /// footer template.
        /// </summary>
        private void SetupMainWindow()
        {
            ((CustomChromeWindow)Window).AdditionalButtonsContainer.Children.Add(new MainWindowView(this));
            RegisterWindowMessages();
            StartHotkeys();
            AddKeyBindings();
            BuildMainMenu();
            Window.MainMenu.FooterDataTemplate = (DataTemplate)Application.Current.TryFindResource(StringTable.Lookup(807485151));

            // The warning is posted to the bell only when the launch options report a bad
            // shortcut.
            if (m_options.BadShortcutDetected)
            {
                TriggerNotificationExtensions.SendBellNotification(TriggerService, BellNotificationType.Warning, Loc.Get(StringTable.Lookup(807484728)), Loc.Get(StringTable.Lookup(807484776)));
            }
        }

        /// <summary>
        /// Uses the hotkey as currently stored, so each call reflects the latest setting.
        /// </summary>
        private void SyncStartMenuShortcutHotkey()
        {
            StartMenuShortcutHotkey.Sync(SettingsService.GetSettings<SettingsCommon>().GlobalOpenHotKey);
        }

        private void OnCommandPaletteClosed(object sender, EventArgs e)
        {
            m_isCommandPaletteOpen = false;
        }

        /// <summary>
        /// The trial-expired dialog is wrapped as a title dialog and shown over the main window's
        /// overlay; ShowTrialExpired runs this through GuiUtils.Invoke.
        /// </summary>
        private void ShowTrialExpiredDialog()
        {
            var dialog = DialogsUtil.AsTitleDialog(ContainerExtensions.BuildUp(new TrialExpiredDialogViewModel()), false);
            GetSubDialogOverlay().ShowDialog(dialog, false, null, true, false, default(Thickness));
        }
    }
}
