/*
 * Holds the state shared by the add-account wizard: the chosen service, the account created for
 * it, the wizard view model and the hosting dialog. Setting SelectedService to a non-null value
 * creates a fresh account for it; setting it to null keeps the previous account.
 */
using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels.Wizards.AddAccount;
using GalaSoft.MvvmLight;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels.Wizards
{
    public sealed class AddAccountWizard : ViewModelBase
    {
        private AccountBase serviceAccount;
        private StorageServiceEntry m_SelectedService;
        private WizardViewModel m_WizardDialog;
        private AddAccountWizardDialogViewModel m_Dialog;

        public StorageServiceEntry SelectedService
        {
            get => m_SelectedService;
            set
            {
                m_SelectedService = value;
                if (value != null)
                {
                    // The service Type needs a public parameterless constructor and must derive
                    // from AccountBase, or this throws.
                    serviceAccount = (AccountBase)Activator.CreateInstance(SelectedService.Type);
                    // Each new selection replaces the account object, so settings made on the
                    // earlier instance are lost.
                    serviceAccount.ID = CommonHelper.RandomInt(100000);
                }
            }
        }

        public AccountBase ServiceAccount => serviceAccount;

        public WizardViewModel WizardDialog
        {
            get => m_WizardDialog;
            set => m_WizardDialog = value;
        }

        public AddAccountWizardDialogViewModel Dialog
        {
            get => m_Dialog;
            set => m_Dialog = value;
        }
    }
}
