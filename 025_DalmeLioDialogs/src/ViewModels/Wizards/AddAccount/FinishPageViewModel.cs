/*
 * Final page of the add-account wizard: it shows the new account's title and a notification text,
 * and offers a command that opens the account's root folder. The constructor turns off back
 * navigation and cancel on the wizard dialog, so the page can only be left through Close or by
 * opening the account. Whether OpenAccountCommand can run depends on IsBusy, and OnLoaded raises
 * CanExecuteChanged again so the button shows the right state once the view appears.
 * TriggerService is set from outside and is used only after the folder content has loaded.
 */
using System;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Info;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Views.AddAccountWizard;
using GalaSoft.MvvmLight.Command;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;

public class FinishPageViewModel : WizardPageDialogViewModel<FinishPage>
{
    private readonly AddAccountWizardContext _wizard;
    private IWizardPage _nextPage;
    private ITriggerService _triggerService;

    public FinishPageViewModel(AddAccountWizardContext wizard)
    {
        _wizard = wizard;
        // The command first sets IsBusy and refreshes CanExecute, which disables the button while
        // it runs. The folder content is fetched on a thread-pool task. Only after that fetch
        // finishes is the open-folder notification pushed and the dialog closed with true.
        OpenAccountCommand = new RelayCommand(async () =>
        {
            try
            {
                IsBusy = true;
                OpenAccountCommand.RaiseCanExecuteChanged();
                FileEntryBase rootFolder = ApiProvider.GetApi(_wizard.ServiceAccount).GetRootFolder();
                await Task.Run(() => ConnectionManagerProvider.GetConnectionManager(_wizard.ServiceAccount).GetFolderContent(rootFolder));
                TriggerService.Push(new OpenFolderNotification(rootFolder));
                CloseDialog(true);
            }
            catch (Exception exp)
            {
                // On any failure the error is logged through GuiUtils.Invoke, and busy is cleared
                // with CanExecute raised again, so the user can try again.
                GuiUtils.Invoke(() =>
                {
                    Log.Error(exp, "Failed to open account root folder.");
                }, true);
                IsBusy = false;
                OpenAccountCommand.RaiseCanExecuteChanged();
            }
            finally
            {
                IsBusy = false;
            }
        }, () => !IsBusy);
        wizard.WizardDialog.DisableNavigateBack();
        wizard.WizardDialog.DisableCancel();
    }

    public override string Title
    {
        get { return Loc.Get("Finish"); }
    }

    public override IWizardPage NextPage
    {
        get { return _nextPage; }
        set { _nextPage = value; }
    }

    public override object Icon
    {
        get { return _wizard.ServiceAccount.SmallLogoResourcePath; }
    }

    public ITriggerService TriggerService
    {
        get { return _triggerService; }
        set { _triggerService = value; }
    }

    public override  System.Collections.Generic.List<MenuItem> Buttons
    {
        get
        {
            // A new list is built on every read, holding a single Close item bound to the base
            // CloseCommand.
            return new System.Collections.Generic.List<MenuItem>
            {
                MenuItemFactory.Create(Loc.Get("Close"), CloseCommand, null)
            };
        }
    }

    protected override Task OnLoaded()
    {
        OpenAccountCommand.RaiseCanExecuteChanged();
        return base.OnLoaded();
    }

    public RelayCommand OpenAccountCommand { get; set; }

    public string AccountTitle
    {
        get { return _wizard.ServiceAccount.Title; }
    }

    public string FinishText
    {
        get { return Loc.Get("Finish_NotificationText"); }
    }
}
