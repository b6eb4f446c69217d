/*
 * Wraps an ICommand so that running it first checks whether the licensing service allows a
 * feature. If it does not, a not-available-in-plan dialog built with the required tier is shown
 * instead. The licensing service can be passed in, or it is resolved from the application
 * container on the first Execute. If no service is found, the command simply runs. CanExecute and
 * its change event are forwarded to the wrapped command, so availability does not depend on the
 * license.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Autofac;

using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Models.License;

using NeatView.Controls;
using NeatView.Misc;

public sealed class LicenseGatedCommand : ICommand
{
    private readonly ICommand _command;
    private readonly LicenseFeature _feature;
    private ILicensingService _licensingService;

    public LicenseGatedCommand(ICommand command, LicenseFeature feature, ILicensingService licensingService)
    {
        _command = command;
        _feature = feature;
        _licensingService = licensingService;
    }

    private ILicensingService GetLicensingService()
    {
        // A resolved service is kept in the field. While resolution keeps returning null, each
        // call tries the container again.
        if (_licensingService != null)
            return _licensingService;

        // Failures from the container or from resolution are swallowed and leave the service null.
        try
        {
            IContainer container = ContainerService.GetContainer();
            _licensingService = container?.ResolveOptional<ILicensingService>();
        }
        catch (Exception)
        {
        }

        return _licensingService;
    }

    public bool CanExecute(object parameter)
    {
        // A null wrapped command counts as executable.
        return _command?.CanExecute(parameter) ?? true;
    }

    public void Execute(object parameter)
    {
        ILicensingService licensingService = GetLicensingService();
        // Having no service means the feature is not gated.
        if (licensingService == null || licensingService.CanUse(_feature))
        {
            _command?.Execute(parameter);
            return;
        }

        NotAvailableInThisPlanDialogViewModel dialog = new NotAvailableInThisPlanDialogViewModel(licensingService.GetRequiredTier(_feature), _feature).BuildUp(false);
        // If no overlay is available, nothing is shown, and the wrapped command still does not
        // run.
        SubDialogOverlay.GetDialogsOverlay()?.Create()?.ShowDialog(DialogsUtil.AsTitleDialog(dialog, false), false, null, true, false, default(Thickness));
    }

    public event EventHandler CanExecuteChanged
    {
        // Handlers attach directly to the wrapped command. When there is none, the subscription is
        // dropped.
        add
        {
            if (_command != null)
                _command.CanExecuteChanged += value;
        }
        remove
        {
            if (_command != null)
                _command.CanExecuteChanged -= value;
        }
    }
}
