/*
 * Backs the compression page of the scheduled-transfer wizard. It seeds compression defaults,
 * moves the archive password between the view's PasswordBox and the transfer view model, and
 * reports a missing password as an error. Init runs on both first load and reload. Validation
 * state lives in Errors, which RefreshErrors rebuilds and IsValid reads.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using DalmeLio.BackupSync.Views.ScheduledTransfer;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Models;
using NeatView.Controls;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings
{
    internal class ScheduledTransferCompressionSettingsDialogVm : AccordionPageDialogViewModel<ScheduledTransferCompressionSettingsDialog>
    {
        private readonly bool _isEditMode;
        private bool _isAdvancedMode;
        /// <summary>
        /// Set once the defaults have been copied, so coming back to this page never overwrites a
        /// level the user has changed since.
        /// </summary>
        private bool _defaultsApplied;

        public ObservableCollection<UiMessage> Errors { get; } = new ObservableCollection<UiMessage>();

        public ScheduledTransferCompressionSettingsDialogVm(ScheduledTransferItemVm vm, bool isEditMode)
        {
            _isEditMode = isEditMode;
            Vm = vm;
            Tooltip = Loc.Get("Backup.Wizard.Compression.Tooltip");
        }

        public ScheduledTransferItemVm Vm { get; }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public ISettingsService SettingsService { get; set; }

        public override string Title => Loc.Get("Backup.Wizard.Compression.Title");

        public override object Icon => FlatIcon.Get("CompressionIcon");

        public bool IsLocalItems => Vm.SourceItems.Any(c => c.AccountId == 1000);

        /// <summary>
        /// Reflects only the last RefreshErrors call, not the password as it stands now.
        /// </summary>
        public override bool IsValid => Errors.Any() == false;

        public bool IsAdvancedMode
        {
            get => _isAdvancedMode;
            set
            {
                if (value == _isAdvancedMode)
                    return;
                _isAdvancedMode = value;
                RaisePropertyChanged();
            }
        }

        protected override Task OnLoaded()
        {
            Init();
            return base.OnLoaded();
        }

        protected override Task OnReLoaded()
        {
            Init();
            return base.OnReLoaded();
        }

        private void Init()
        {
            // Edit mode keeps the levels already stored on the transfer; only a new transfer takes
            // them from the global compression settings.
            if (_isEditMode == false && _defaultsApplied == false)
            {
                _defaultsApplied = true;
                var compressionSettings = SettingsService.GetSettings<SettingsCompression>();
                Vm.ZipCompressionLevel = compressionSettings.CompressionLevel;
                Vm.ZipProtectionLevel = compressionSettings.ProtectionLevel;
            }

            // PasswordBox.Password cannot be data-bound in WPF, so the value is pushed in by hand.
            // It is assigned before the handler is attached, so this assignment does not write
            // back into Vm.
            Dialog.PasswordBox.Password = Vm.ZipPassword;
            Dialog.PasswordBox.PasswordChanged += PasswordBoxOnPasswordChanged;
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            Dialog.PasswordBox.PasswordChanged -= PasswordBoxOnPasswordChanged;
            return base.OnClosing(args);
        }

        private void PasswordBoxOnPasswordChanged(object sender, RoutedEventArgs e)
        {
            Vm.ZipPassword = Dialog.PasswordBox.Password;
            RefreshErrors();
        }

        public override bool RefreshErrors()
        {
            Errors.Clear();

            // Whitespace counts as empty: with protection enabled, a password of three spaces adds
            // one error and returns false.
            if (Vm.ZipPasswordProtectionEnabled && string.IsNullOrWhiteSpace(Vm.ZipPassword))
                Errors.Add(UiMessage.AsError(Loc.Get("Backup.Wizard.Compression.PasswordRequired")));

            return Errors.Count == 0;
        }
    }
}
