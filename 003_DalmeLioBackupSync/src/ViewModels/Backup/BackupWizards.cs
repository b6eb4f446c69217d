/*
 * Builds the same add, edit and rename wizards as the backup dialog, but the host overlay, the
 * picker overlay and the backup collection come from the caller rather than from a dialog. Each
 * method creates an AddNewWizardContext and stores the picker overlay on it. It then wraps a first
 * page in WizardViewModel and WizardDialogViewModel and shows the result on the host overlay
 * without awaiting it.
 */
using DalmeLio.Core.Misc;
using NeatView.Controls;
using NeatView.ViewModels;
using System;
using System.Collections.ObjectModel;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.BackupSync.ViewModels.Backup.Wizard;
using DalmeLio.BackupSync;

namespace DalmeLio.BackupSync.ViewModels.Backup;

/// <summary>
/// Opens the backup add/edit/rename wizards on a given host overlay.
/// </summary>
public static class BackupWizards {
    /// <summary>
    /// Delegates with a null seed, which skips the seeding step.
    /// </summary>
    public static void OpenAddNew(SubDialogOverlay host, SubDialogOverlay pickerOverlay, ObservableCollection<BackupItemVm> allBackups) {
        OpenAddNew(host, pickerOverlay, allBackups, null);
    }

    /// <summary>
    /// Add-new wizard with the new backup pre-filled by an optional seed.
    /// </summary>
    public static void OpenAddNew(SubDialogOverlay host, SubDialogOverlay pickerOverlay, ObservableCollection<BackupItemVm> allBackups, Action<BackupItemVm> seed) {
        AddNewWizardContext ctx = new() { Overlay = pickerOverlay };
        // The seed runs on the context's BackupItem before the first page is built, so that page
        // sees the pre-filled values.
        if (seed != null)
            seed(ctx.BackupItem);
        ctx.WizardDialog = new WizardViewModel(
            new SourceTargetItemsPageVm(ctx, allBackups).BuildUp());
        WizardDialogViewModel wizard = new(ctx);
        host.ShowDialog(wizard);
    }

    public static void OpenEdit(BackupItemVm item, SubDialogOverlay host, SubDialogOverlay pickerOverlay, ObservableCollection<BackupItemVm> allBackups) {
        AddNewWizardContext ctx = new(item) { Overlay = pickerOverlay };
        ctx.WizardDialog = new WizardViewModel(
            new SourceTargetItemsPageVm(ctx, allBackups).BuildUp());
        WizardDialogViewModel wizard = new(ctx);
        host.ShowDialog(wizard);
    }

    /// <summary>
    /// Rename needs no backup collection because it opens only the finalize page.
    /// </summary>
    public static void OpenRename(BackupItemVm item, SubDialogOverlay host, SubDialogOverlay pickerOverlay) {
        AddNewWizardContext ctx = new(item) { Overlay = pickerOverlay };
        ctx.WizardDialog = new WizardViewModel(new FinalizePageWizardVm(ctx).BuildUp());
        WizardDialogViewModel wizard = new(ctx);
        host.ShowDialog(wizard);
    }
}
