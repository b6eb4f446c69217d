/*
 * Gates a command behind a license feature: Execute runs the inner command when the feature is
 * usable or no licensing service can be found, and otherwise shows a not-available-in-this-plan
 * dialog naming the required tier. CanExecute and CanExecuteChanged pass straight through to the
 * inner command, so a locked feature still looks enabled.
 */
using Autofac;
using NeatView.Misc;
using System;

public sealed class LicensedCommand : System.Windows.Input.ICommand
{
    private readonly System.Windows.Input.ICommand _inner;
    private readonly DalmeLio.Models.License.LicenseFeature _feature;
    private DalmeLio.Core.Services.ILicensingService _licensingService;

    public LicensedCommand(System.Windows.Input.ICommand inner, DalmeLio.Models.License.LicenseFeature feature, DalmeLio.Core.Services.ILicensingService licensingService)
    {
        _inner = inner;
        _feature = feature;
        _licensingService = licensingService;
    }

    /// <summary>
    /// Returns the injected service, or else looks one up in the container and keeps it; a failed
    /// or empty lookup gives null and is tried again on the next call.
    /// </summary>
    private DalmeLio.Core.Services.ILicensingService Resolve()
    {
        if (_licensingService != null)
            return _licensingService;

        try
        {
            _licensingService = DalmeLio.Core.Base.ContainerService.GetContainer()?.ResolveOptional<DalmeLio.Core.Services.ILicensingService>();
        }
        catch
        {
        }

        return _licensingService;
    }

    public bool CanExecute(object parameter)
    {
        return _inner?.CanExecute(parameter) ?? true;
    }

    public void Execute(object parameter)
    {
        DalmeLio.Core.Services.ILicensingService service = Resolve();
        if (service == null || service.CanUse(_feature))
        {
            _inner?.Execute(parameter);
            return;
        }

        var dialog = global::DalmeLio.Core.Misc.ContainerExtensions.BuildUp(new DalmeLio.Dialogs.ViewModels.License.NotAvailableInThisPlanDialogViewModel(service.GetRequiredTier(_feature), _feature), false);

        var subDialog = NeatView.Controls.SubDialogOverlay.GetDialogsOverlay()?.Create();
        subDialog?.ShowDialog(dialog.AsTitleDialog(false), false);
    }

    public event EventHandler CanExecuteChanged { add { if (_inner != null) _inner.CanExecuteChanged += value; } remove { if (_inner != null) _inner.CanExecuteChanged -= value; } }
}
