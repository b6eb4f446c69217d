using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views.License;
using DalmeLio.Models.License;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DalmeLio.Dialogs.ViewModels.License
{
    /// <summary>
    /// Free-plan picker: shows which logins (beyond 3) and jobs the Free plan would drop and
    /// lets the user switch to Free, keep everything on a paid plan, or cancel. The choice is
    /// reported through <see cref="Outcome"/> when the dialog closes.
    /// </summary>
    public class FreePlanPickerDialogViewModel : DialogViewModel<FreePlanPickerDialog>
    {
        private int lostBackups;
        private int lostTransfers;
        private ILicensingService licenseService;
        private IReadOnlyList<FreePlanStorageRow> connections;
        private string removedText;
        private string deletedText;
        private string keepAllText = Loc.Get("lic_free_picker_keep_all");
        private bool hasEncryptedJobs;
        private FreePlanPickerOutcome outcome;

        private FreePlanPickerDialogViewModel() { }

        /// <summary>
        /// Builds a picker from the current accounts and the backup and scheduled-transfer requests.
        /// </summary>
        public static async Task<FreePlanPickerDialogViewModel> CreateAsync(
            IBackupRequestsService backups,
            IScheduledTransferRequestsService transfers)
        {
            // Null entries are left out, and a missing accounts service gives an empty list instead
            // of failing.
            var liveDesktopConnections = (AccountsProvider.Instance?.Accounts ?? new List<AccountBase>())
                .Where(a => a != null)
                .ToList();
            var connectionIds = liveDesktopConnections.Select(a => a.ID).ToList();
            var vm = new FreePlanPickerDialogViewModel();
            // Every row starts checked, so the limit of 3 takes effect through RefreshCanToggle
            // right after the rows are built.
            vm.Connections = liveDesktopConnections
                .Select(a => new FreePlanStorageRow(a, isChecked: true, () => vm.RefreshCanToggle()))
                .ToList();
            // The rows past the first 3, in account order, are the ones listed as removed; with 3
            // or fewer rows this is an empty string, so HasRemovedText is false.
            vm.RemovedText = string.Join(", ", vm.Connections.Skip(3).Select(c => c.Title));
            // The row callbacks use vm.RefreshCanToggle, so the rows must be assigned before this
            // call for it to see them.
            vm.RefreshCanToggle();

            // A failed or null load counts as no items, so one broken service cannot stop the
            // picker from opening.
            var backupItems = await SoftLoad(backups.GetAll) ?? new List<DalmeLio.Models.Backup.BackupItem>();
            var transferItems = await SoftLoad(transfers.GetAll) ?? new List<DalmeLio.Models.ScheduledTransfer.ScheduledTransferItem>();
            // Counted against the ids checked when the picker was built, with all rows checked;
            // later changes to the checkboxes do not change these counts.
            vm.lostBackups = backupItems.Count(b => IsLost(vm.KeptIds, connectionIds, b.SourceParentFolder, b.TargetParentFolder));
            vm.lostTransfers = transferItems.Count(t => IsLost(vm.KeptIds, connectionIds, t.SourceParentFolder, t.TargetParentFolder));
            vm.HasEncryptedJobs = transferItems.Any(t => t.ZipPasswordProtectionEnabled)
                || backupItems.Any(b => b.IsEncryptionEnabled);
            // Null when nothing would be lost, so HasDeletedText is false. Backup titles come
            // first, then transfer titles.
            vm.DeletedText = (vm.lostBackups + vm.lostTransfers) > 0
                ? string.Join(", ", backupItems.Where(b => IsLost(vm.KeptIds, connectionIds, b.SourceParentFolder, b.TargetParentFolder)).Select(b => b.Name)
                    .Concat(transferItems.Where(t => IsLost(vm.KeptIds, connectionIds, t.SourceParentFolder, t.TargetParentFolder)).Select(t => t.Name)))
                : null;
            return vm;
        }

        public ILicensingService LicensingService { get => licenseService; set => licenseService = value; }
        public override string Title => Loc.Get("lic_free_picker_title");
        public override object Icon => FlatIcon.Get("ic_tag");

        // ── Raw data, for XAML binding ───────────────────────────────────────────

        /// <summary>The live desktop connections, one row each.</summary>
        public IReadOnlyList<FreePlanStorageRow> Connections { get => connections; private set => connections = value; }

        /// <summary>Titles of the connections past the first 3.</summary>
        public string RemovedText { get => removedText; private set => removedText = value; }

        /// <summary>Titles of jobs the free plan would delete.</summary>
        public string DeletedText { get => deletedText; private set => deletedText = value; }

        /// <summary>True when <see cref="RemovedText"/> carries information worth displaying.</summary>
        public bool HasRemovedText => !string.IsNullOrEmpty(RemovedText);

        /// <summary>True when <see cref="DeletedText"/> carries information worth displaying.</summary>
        public bool HasDeletedText => !string.IsNullOrEmpty(DeletedText);

        /// <summary>True when any job uses encryption.</summary>
        public bool HasEncryptedJobs { get => hasEncryptedJobs; private set => hasEncryptedJobs = value; }

        /// <summary>True only when there is a choice to make, i.e. more than 3 connections.</summary>
        public bool ShowChoice => Connections.Count > 3;

        /// <summary>True when nothing would be deleted or dropped.</summary>
        public bool IsEmpty => !ShowChoice && lostBackups == 0 && lostTransfers == 0;

        /// <summary>Account ids of the checked rows, the logins the user chose to keep.</summary>
        public IReadOnlyCollection<int> KeptIds =>
            Connections.Where(r => r.IsChecked).Select(r => r.Id).ToList();

        /// <summary>How the picker was closed.</summary>
        public FreePlanPickerOutcome Outcome { get => outcome; private set => outcome = value; }

        // ── Pre-formatted strings ────────────────────────────────────────────────

        public string Intro => Loc.Get(ShowChoice ? "lic_free_picker_intro_choose" : "lic_free_picker_intro_confirm", 3);
        public string KeepAllText { get => keepAllText; private set { keepAllText = value; RaisePropertyChanged(() => KeepAllText); } }

        // ── Commands ─────────────────────────────────────────────────────────────

        public ICommand ContinueCommand => new DelegateCommand(ContinuePick);
        public ICommand KeepEverythingCommand => new DelegateCommand(KeepEverything);
        public ICommand CancelCommand => new DelegateCommand(CloseCancel);

        protected override async Task OnLoaded()
        {
            // No app name is passed here, and the pricing check is for Core; as with the app
            // dialog, the picker attaches itself only when an offer is available.
            var response = await LicensePricing.GetPriceDisplayAsync("", LicenseTier.Core, LicensingService);
            if (response.IsOfferAvailable())
                GuiUtils.Invoke(() => GetRootDialog()?.AddDialog(this));
        }

        /// <summary>Locks the unchecked rows once 3 rows are checked.</summary>
        private void RefreshCanToggle()
        {
            if (Connections == null) return;
            var checkedCount = Connections.Count(r => r.IsChecked);
            // Example: with 3 of 5 rows checked, the 2 unchecked rows get CanToggle false, while
            // the checked rows stay toggleable so one can be unchecked.
            var atLimit = checkedCount >= 3;
            foreach (var row in Connections)
                row.CanToggle = row.IsChecked || !atLimit;
        }

        /// <summary>Continue on the free plan with the current logins checked.</summary>
        private void ContinuePick()
        {
            // Outcome must be set before the dialog closes, because callers read it once the
            // dialog has closed.
            Outcome = FreePlanPickerOutcome.SwitchToFree;
            CloseDialog(result: true);
        }

        /// <summary>"Keep everything — move to a paid plan": opens the purchase page and closes
        /// the dialog.</summary>
        private void KeepEverything()
        {
            // This closes as unsuccessful even though Outcome records Buy, so callers must look at
            // Outcome and not only at the success flag.
            Outcome = FreePlanPickerOutcome.Buy;
            LicensePricing.OpenPurchasePage("account_license_whyFreeDelete");
            CloseDialog(result: false);
        }

        // ── Helpers ──────────────────────────────────────────────────────────────

        /// <summary>
        /// A job is lost when one of its folders lies in a stored connection that is not kept;
        /// local folders belong to no stored connection.
        /// </summary>
        private static bool IsLost(IReadOnlyCollection<int> keptIds, List<int> connectionIds, params DalmeLio.Core.Models.FileEntryBase[] folders)
        {
            return folders.Any(f => f != null && connectionIds.Contains(f.AccountId) && !keptIds.Contains(f.AccountId));
        }

        private static async Task<IEnumerable<T>> SoftLoad<T>(Func<Task<List<T>>> loadItems)
        {
            // Both a null delegate and a null result give an empty sequence; any exception is
            // swallowed the same way.
            try { var items = loadItems != null ? await loadItems() : null; return items ?? Enumerable.Empty<T>(); }
            catch { return Enumerable.Empty<T>(); }
        }

        // ── Images ───────────────────────────────────────────────────────────────

        /// <summary>Loads a logo for a row; <c>null</c> when the image can't be loaded.</summary>
        internal static System.Windows.Media.ImageSource LoadLogo(string uri)
        {
            try
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(uri);
                // OnLoad reads the whole image during EndInit, so the source is not needed
                // afterwards; Freeze makes the bitmap usable from other threads.
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.EndInit();
                bmp.Freeze();
                return bmp;
            }
            catch (Exception) { return null; }
        }

        private void CloseCancel()
        {
            // Outcome is left at its default value on cancel.
            CloseDialog(result: false);
        }
    }
}
