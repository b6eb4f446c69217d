/*
 * Drives a licensing dialog that stays open until the user activates a trial or a purchased key,
 * with three commands: open the purchase page, enter a key, or start a trial. Both activation
 * paths follow the same steps. Each shows a busy overlay, calls the licensing service, closes the
 * overlay, and fetches the license info for a confirmation dialog. It then clears PreventClose and
 * closes with a true result. A failure closes the busy overlay and shows an error dialog instead,
 * leaving this dialog open.
 */
using System;
using App.Views;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Models.License;
using Microsoft.Extensions.Logging;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

public sealed class LicenseDialogViewModel : DialogViewModel<SubDialogView>
{
    public ILicensingService LicensingService { get; set; }
    public ILogger<LicenseDialogViewModel> Logger { get; set; }

    public LicenseDialogViewModel()
    {
        // Cleared only on the two success paths, right before CloseDialog(true).
        PreventClose = true;
    }

    public override string Title => Loc.Get( StringTable.Lookup( 807483931 ), ServiceEndpoints.BrandName );
    public override object Icon => FlatIcon.Get( StringTable.Lookup( 807484131 ) );

    // ViewModel display properties
    public string InitialActivationBody => Loc.Get(StringTable.Lookup(807483968) , ServiceEndpoints.TrialDays);
    public string TrialButtonTitle      => Loc.Get(StringTable.Lookup(807484079), ServiceEndpoints.TrialDays);

    /// <summary>
    /// Each read of these properties builds a new DelegateCommand around the matching action.
    /// </summary>
    public System.Windows.Input.ICommand ActivateTrialCommand => new DelegateCommand( DoActivateTrial );
    public System.Windows.Input.ICommand BuyFullLicenseCommand => new DelegateCommand( DoBuyFullLicense );
    public System.Windows.Input.ICommand EnterLicenseKeyCommand => new DelegateCommand( DoEnterLicenseKey );

    // ---- Actions ----

    private void DoBuyFullLicense()
    {
        // Opens the purchase page with the shell's default handler; UseShellExecute is what lets a
        // URL launch rather than be treated as an executable path.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo( ServiceEndpoints.BaseUrl + StringTable.Lookup(807484149) ) { UseShellExecute = true });
    }

    private async void DoEnterLicenseKey()
    {
        var keyDialog = new LicenseKeyPromptDialogViewModel();
        // The await returns once the prompt closes; a false DialogResult means the user backed
        // out, and nothing else happens.
        await Dialog.Overlay.ShowDialog( keyDialog.AsTitleDialog() );
        if( keyDialog.DialogResult )
        {
            var busy = new BusyDialogViewModel();
            // Not awaited, so the activation below runs while the busy overlay is visible; the
            // success path and the catch each close it explicitly.
            Dialog.Overlay.ShowDialog( busy );
            try
            {
                await LicensingService.Activate( keyDialog.Text );
                await busy.Close( true );
                LicenseInfo info = await LicensingService.GetInfo();
                var activatedVm = new LicenseActivatedViewModel( info ).BuildUp();
                await Dialog.Overlay.ShowDialog( activatedVm.AsTitleDialog() );
                PreventClose = false;
                await CloseDialog( true );
            }
            catch( Exception ex )
            {
                await busy.Close( true );
                await Dialog.Overlay.ShowDialog( DialogsUtil.ErrorV2( ex, StringTable.Lookup(807483906) ) );
            }
        }
    }

    private async void DoActivateTrial()
    {
        var busy = new BusyDialogViewModel();
        Dialog.Overlay.ShowDialog( busy );
        try
        {
            await LicensingService.ActivateTrial();
            await busy.Close( true );
            LicenseInfo info = await LicensingService.GetInfo();
            var activatedVm = new TrialActivatedDialogViewModel( info ).BuildUp();
            await Dialog.Overlay.ShowDialog( activatedVm.AsTitleDialog() );
            PreventClose = false;
            await CloseDialog( true );
        }
        catch( Exception ex )
        {
            await busy.Close( true );
            // A NotAllowed web error is reported as the trial having been used already; any other
            // failure gets the generic error dialog.
            if( ex is WebApiException webEx && webEx.Code == ReturnCode.NotAllowed )
            {
                await Dialog.Overlay.ShowDialog( new TrialAlreadyUsedDialogViewModel().AsTitleDialog() );
            }
            else
            {
                await Dialog.Overlay.ShowDialog( DialogsUtil.ErrorV2( ex, StringTable.Lookup(807483947) ) );
            }
        }
    }
}
