/*
 * Builds the wizard's notification page. For each job outcome (failure, completed with errors,
 * success) there is an editor that writes the chosen channels straight into the job's notification
 * rules. NotificationsSettingsDialogVm first makes sure the job has a rule set, copying the global
 * default when it has none. It then wraps each outcome's rule in a NotificationEventRuleVm, along
 * with recent contacts and whether Telegram and email are set up. Each editor also derives
 * warnings for channels that are enabled but not configured, and an icon for the chosen script.
 */
using System.Reflection;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Models.Backup;
using NeatView.Controls;
using NeatView.Ext;
using NeatView.Misc;
using NeatView.ViewModels;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard.Settings
{
    /// <summary>
    /// Editable notification channels for one job outcome (Failure, CompletedWithErrors, Success).
    /// </summary>
    public class NotificationEventRuleVm : ViewModelBase
    {
        /// <summary>
        /// Rule being edited; every setter writes into it directly, so this class has no separate
        /// save or cancel step.
        /// </summary>
        private readonly NotificationEventRule _model;
        /// <summary>
        /// Configuration checks taken at construction; they affect only NotificationWarnings and
        /// change only when the editor is rebuilt.
        /// </summary>
        private readonly bool _telegramConfigured;
        private readonly bool _emailConfigured;
        /// <summary>
        /// Optional callback, run on each notice that goes through this class's
        /// RaisePropertyChanged override.
        /// </summary>
        private readonly Action _onChanged;

        public List<string> WebhookMethods { get; } = new List<string>
        {
            "GET", "POST", "PUT"
        };

        /// <summary>
        /// knownContacts defaults to an empty list. Both configured flags default to true, so no
        /// warnings appear unless the caller passes false.
        /// </summary>
        public NotificationEventRuleVm(string header, NotificationEventRule model, List<string> knownContacts = null, Action onChanged = null, bool telegramConfigured = true, bool emailConfigured = true)
        {
            Header = header;
            _model = model;
            _onChanged = onChanged;
            _telegramConfigured = telegramConfigured;
            _emailConfigured = emailConfigured;
            KnownContacts = knownContacts ?? new List<string>();
        }

        public static bool IsTelegramConfigured(ISettingsService settings)
        {
            // Telegram counts as set up when a non-blank UserId is stored.
            return !string.IsNullOrWhiteSpace(settings.GetSettings<SettingsTelegram>().UserId);
        }

        public static bool IsEmailConfigured(ISettingsService settings)
        {
            // Email counts as set up when a non-blank Username is stored.
            return !string.IsNullOrWhiteSpace(settings.GetSettings<SettingsEmail>().Username);
        }

        /// <summary>
        /// Warnings for enabled channels that lack their required configuration.
        /// </summary>
        public IEnumerable<UiMessage> NotificationWarnings
        {
            get
            {
                // A new list on each read; the Telegram and Email setters raise this property so
                // the view reads it again.
                var warnings = new List<UiMessage>();

                if (Telegram && !_telegramConfigured)
                    warnings.Add(UiMessage.AsWarning(Loc.Get("Notifications.Editor.TelegramNotConnected")));

                if (Email && !_emailConfigured)
                    warnings.Add(UiMessage.AsWarning(Loc.Get("Notifications.Editor.EmailNotConfigured")));

                return warnings;
            }
        }

        public string Header { get; }

        public List<string> KnownContacts { get; }

        public bool Popup
        {
            get => _model.Popup;
            set { _model.Popup = value; RaisePropertyChanged(); }
        }

        public bool Telegram
        {
            get => _model.Telegram;
            // The extra notice calls the base method directly, so _onChanged runs once per change,
            // not twice.
            set { _model.Telegram = value; RaisePropertyChanged(); base.RaisePropertyChanged(nameof(NotificationWarnings)); }
        }

        public bool Email
        {
            get => _model.Email;
            set { _model.Email = value; RaisePropertyChanged(); base.RaisePropertyChanged(nameof(NotificationWarnings)); }
        }

        public string EmailRecipients
        {
            get => _model.EmailRecipients;
            set { _model.EmailRecipients = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Calls from the setters here reach this override and invoke _onChanged, while explicit
        /// base.RaisePropertyChanged calls skip the callback.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
            _onChanged?.Invoke();
        }

        public bool Webhook
        {
            get => _model.Webhook;
            set { _model.Webhook = value; RaisePropertyChanged(); }
        }

        public string WebhookUrl
        {
            get => _model.WebhookUrl;
            set { _model.WebhookUrl = value; RaisePropertyChanged(); }
        }

        public string WebhookMethod
        {
            // An empty method shows as GET, but the model keeps its empty value until a method is
            // set.
            get => string.IsNullOrEmpty(_model.WebhookMethod) ? "GET" : _model.WebhookMethod;
            set { _model.WebhookMethod = value; RaisePropertyChanged(); }
        }

        public bool Script
        {
            get => _model.Script;
            set { _model.Script = value; RaisePropertyChanged(); }
        }

        public string ScriptPath
        {
            get => _model.ScriptPath;
            set
            {
                _model.ScriptPath = value;
                RaisePropertyChanged();
                // The icon and its flag are derived from the path, so both are raised again when
                // the path changes.
                base.RaisePropertyChanged(nameof(ScriptIcon));
                base.RaisePropertyChanged(nameof(HasScriptIcon));
            }
        }

        /// <summary>
        /// Derived on every read; HasScriptIcon reads it again, so the icon is extracted each time.
        /// </summary>
        public ImageSource ScriptIcon => GetIcon(_model.ScriptPath);

        public bool HasScriptIcon => ScriptIcon != null;

        public string ScriptArguments
        {
            get => _model.ScriptArguments;
            set { _model.ScriptArguments = value; RaisePropertyChanged(); }
        }

        public ICommand BrowseScriptCommand => new DelegateCommand(OnBrowseScript);

        private void OnBrowseScript()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Executable or script (*.exe;*.bat;*.cmd;*.ps1)|*.exe;*.bat;*.cmd;*.ps1|All files (*.*)|*.*"
            };
            // ShowDialog returns a nullable bool; only an explicit true, meaning a file was
            // picked, changes ScriptPath.
            if (dlg.ShowDialog() == true)
            {
                ScriptPath = dlg.FileName;
            }
        }

        private static ImageSource GetIcon(string path)
        {
            // A blank path, no associated icon or any extraction or conversion error yields null,
            // which makes HasScriptIcon false.
            if (string.IsNullOrWhiteSpace(path))
                return null;

            try
            {
                var icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
                if (icon == null) return null;

                // Converts the Win32 icon handle into a WPF image covering the icon's full size.
                return Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    new Int32Rect(0, 0, icon.Width, icon.Height),
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    class NotificationsSettingsDialogVm : AccordionPageDialogViewModel<NotificationsSettingsDialog>
    {
        /// <summary>
        /// One editor per outcome, replaced each time BuildEventVms runs.
        /// </summary>
        private NotificationEventRuleVm _failure;
        private NotificationEventRuleVm _completedWithErrors;
        private NotificationEventRuleVm _success;

        public NotificationsSettingsDialogVm(BackupItemVm vm)
        {
            Vm = vm;
        }

        [Obfuscation(Feature = "renaming", Exclude = true)]
        public ISettingsService SettingsService { get; set; }

        public BackupItemVm Vm { get; }

        public override string Title => Loc.Get("Backup.Wizard.Notifications.Title");
        public override object Icon => FlatIcon.Get("NotificationIcon");

        public NotificationEventRuleVm Failure
        {
            get => _failure;
            // The setters are private; they raise a notice so the view picks up each editor that
            // BuildEventVms swaps in.
            private set { _failure = value; RaisePropertyChanged(() => Failure); }
        }

        public NotificationEventRuleVm CompletedWithErrors
        {
            get => _completedWithErrors;
            private set { _completedWithErrors = value; RaisePropertyChanged(() => CompletedWithErrors); }
        }

        public NotificationEventRuleVm Success
        {
            get => _success;
            private set { _success = value; RaisePropertyChanged(() => Success); }
        }

        protected override Task OnLoaded()
        {
            BuildEventVms();
            return base.OnLoaded();
        }

        /// <summary>
        /// Rebuilding on reload picks up rule sets and channel configuration that changed since the
        /// page was first shown.
        /// </summary>
        protected override Task OnReLoaded()
        {
            BuildEventVms();
            return base.OnReLoaded();
        }

        private void BuildEventVms()
        {
            // A job without rules gets a clone of the global default, so later edits change the
            // job's copy and not the default object.
            if (Vm.Model.NotificationRules == null)
                Vm.Model.NotificationRules = GetGlobalDefault().Clone();

            var rules = Vm.Model.NotificationRules;
            // All three editors share one contacts list and one pair of configuration checks, and
            // none is given a change callback.
            var knownContacts = GetKnownContacts();
            bool telegramConfigured = NotificationEventRuleVm.IsTelegramConfigured(SettingsService);
            bool emailConfigured = NotificationEventRuleVm.IsEmailConfigured(SettingsService);

            // rules.For selects each outcome's rule, which the editor then edits in place.
            Failure = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.Failure"), rules.For(JobOutcome.Failure), knownContacts, telegramConfigured: telegramConfigured, emailConfigured: emailConfigured);
            CompletedWithErrors = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.CompletedWithErrors"), rules.For(JobOutcome.CompletedWithErrors), knownContacts, telegramConfigured: telegramConfigured, emailConfigured: emailConfigured);
            Success = new NotificationEventRuleVm(Loc.Get("Notifications.Outcome.Success"), rules.For(JobOutcome.Success), knownContacts, telegramConfigured: telegramConfigured, emailConfigured: emailConfigured);
        }

        private NotificationRuleSet GetGlobalDefault()
        {
            try
            {
                // Falls back to the built-in default when the service or the settings are absent,
                // when no default is stored, or when reading throws.
                return SettingsService?.GetSettings<SettingsBackup>()?.DefaultNotificationRules
                    ?? NotificationRuleSet.CreateDefault();
            }
            catch
            {
                return NotificationRuleSet.CreateDefault();
            }
        }

        private List<string> GetKnownContacts()
        {
            try
            {
                // Recent recipients from the share settings serve as contact suggestions; if they
                // are absent or reading fails, the list is empty.
                return SettingsService?.GetSettings<SettingsShare>()?.RecentRecipients
                    ?? new List<string>();
            }
            catch
            {
                return new List<string>();
            }
        }
    }
}
