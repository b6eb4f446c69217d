/*
 * Backs an overlay dialog that cannot be dismissed until a license is activated. One command opens
 * a purchase page through the shell. The other prompts for a key, activates it through
 * LicensingService while a busy overlay shows, displays the returned license info, then lifts
 * PreventClose and closes. Any failure closes the busy overlay and shows an error dialog.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using App.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.ViewModels.License;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

public sealed class TrialExpiredDialogViewModel : DialogViewModel<OverlayDialogView>
{
    public TrialExpiredDialogViewModel()
    {
        PreventClose = true;
    }

    public override string Title => Loc.Get(StringTable.Lookup(807484101));
    public override object Icon => FlatIcon.Get(StringTable.Lookup(807483694));
    public string TrialExpiredBody => Loc.Get(StringTable.Lookup(807483653), ServiceEndpoints.TrialDays);

    /// <summary>
    /// Assigned after construction, and it must be set before EnterLicenseKeyCommand runs, since
    /// that command calls Activate and GetInfo on it.
    /// </summary>
    public ILicensingService LicensingService { get; set; } = null!;

    public Microsoft.Extensions.Logging.ILogger<TrialExpiredDialogViewModel> Logger { get; set; } = null!;

    public ICommand BuyFullLicenseCommand => new DelegateCommand(() =>
    {
        Process.Start(new ProcessStartInfo(ServiceEndpoints.BaseUrl + StringTable.Lookup(807484149)) { UseShellExecute = true });
    });
    
    public ICommand EnterLicenseKeyCommand => new DelegateCommand(async () =>
    {
        var busyDialog = new BusyDialogViewModel();
        try
        {
            var licenseKeyDialog = new LicenseKeyPromptDialogViewModel();
            await Dialog.dialogOverlay.ShowDialog(licenseKeyDialog.AsTitleDialog(false));
            if (licenseKeyDialog.DialogResult)
            {
                // The busy overlay is not awaited, so it stays up while activation runs and is
                // closed explicitly once Activate returns.
                _ = Dialog.dialogOverlay.ShowDialog(busyDialog);
                await LicensingService.Activate(licenseKeyDialog.Text);
                await busyDialog.Close(true);
                var dialog = new LicenseActivatedViewModel(await LicensingService.GetInfo())
                    .BuildUp(false)
                    .AsTitleDialog(false);
                await Dialog.dialogOverlay.ShowDialog(dialog);
                // PreventClose is cleared only here, after a successful activation, so that
                // CloseDialog can close the dialog.
                PreventClose = false;
                await CloseDialog(true);
            }
        }
        catch (Exception e)
        {
            await busyDialog.Close(true);
            
            await Dialog.dialogOverlay.ShowDialog(e.ErrorV2(StringTable.Lookup(807483906)));
        }
    });
}
