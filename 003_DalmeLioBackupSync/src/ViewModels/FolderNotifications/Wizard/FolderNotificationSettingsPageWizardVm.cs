/*
 * Second wizard page: groups the folder notification's settings into four accordion sections, each
 * editing the shared item view model from the wizard context. The sections are added in OnLoaded,
 * with the events section first and expanded. NEXT is enabled only while every section reports
 * IsValid. Pressing it runs RefreshErrors on each section and, when all of them pass, sets the
 * finalize page as NextPage and closes this page.
 */
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Core.Misc;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight.Command;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard
{
    internal class FolderNotificationSettingsPageWizardVm : WizardPageDialogViewModel<FolderNotificationSettingsPageWizardDialog>, IWizardPage
    {
        private readonly FolderNotificationAddNewWizardContext _wizardContext;

        public FolderNotificationSettingsPageWizardVm(FolderNotificationAddNewWizardContext wizardContext)
        {
            _wizardContext = wizardContext;
            // Starts empty and is filled in OnLoaded, so before load GoNextCommand sees no
            // sections, and All over an empty list returns true.
            Items = new ObservableCollection<AccordionPageDialogViewModel>();
        }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public IFolderNotificationRequestsService FolderNotificationRequestsService { get; set; }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public RelayCommand SubmitCommand { get; set; }

        public override string Title
        {
            get
            {
                if (!_wizardContext.IsEdit)
                {
                    return "Create Folder Notification (2/3)";
                }

                return "Edit Folder Notification (2/3)";
            }
        }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public ICommand GoNextCommand
        {
            get
            {
                // A new command is built on each read, and its can-execute lambda checks every
                // section again each time it is evaluated.
                return new DelegateCommand(OnGoNext, () =>
                {
                    return Items.All(c => c.IsValid);
                });
            }
        }

        public ObservableCollection<AccordionPageDialogViewModel> Items { get; }
        public override IWizardPage NextPage { get; set; }

        protected override Task OnLoaded()
        {
            Items.Add(new Settings.FolderNotificationEventsSettingsDialogVm(_wizardContext.FolderNotificationItem)
            {
                IsExpanded = true
            });

            Items.Add(new Settings.FolderNotificationLaunchTypeSettingsDialogVm(_wizardContext.FolderNotificationItem));
            Items.Add(new Settings.FolderNotificationMissedRunPolicySettingsDialogVm(_wizardContext.FolderNotificationItem));
            Items.Add(new Settings.FolderNotificationRetentionSettingsDialogVm(_wizardContext.FolderNotificationItem));

            return base.OnLoaded();
        }

        private async void OnGoNext()
        {
            // Stops at the first section whose RefreshErrors returns false and leaves the page
            // open; later sections are not refreshed in that case.
            foreach (var item in Items)
            {
                if (!item.RefreshErrors())
                {
                    return;
                }
            }

            // The finalize page gets the same wizard context, so it submits the item edited on
            // this page.
            NextPage = new FolderNotificationFinalizePageWizardVm(_wizardContext).BuildUp();
            CloseDialog(true);
        }

        public override List<MenuItem> Buttons
        {
            get
            {
                return new List<MenuItem>
                {
                    MenuItemFactory.Create("NEXT", GoNextCommand)
                };
            }
        }
    }
}
