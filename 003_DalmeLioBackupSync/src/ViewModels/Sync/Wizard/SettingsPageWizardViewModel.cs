/*
 * Final wizard page. Its single primary-colored button reads CREATE or UPDATE and saves the
 * context model through RequestsService, calling Update for an edit and Add otherwise. On success
 * the page closes with a true result.
 */
using System.Collections.Generic;
using System.Reflection;
using DalmeLio.BackupSync.Views.Sync.Wizard;
using DalmeLio.Requests.Services;
using GalaSoft.MvvmLight.Command;
using NeatView.Enum;
using NeatView.Extent;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Sync.Wizard
{
    internal class SettingsPageWizardViewModel : WizardPageDialogViewModel<SetingsPageWizardDialog>, IWizardPage
    {
        private readonly AddNewWizardContext _wizardContext;

        public SettingsPageWizardViewModel(AddNewWizardContext wizardContext)
        {
            _wizardContext = wizardContext;

            // Created once here, unlike the first page's command, which is rebuilt on each read.
            GoNextCommand = new RelayCommand(OnGoNext);
        }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public ISyncRequestsService RequestsService { get; set; }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public RelayCommand GoNextCommand { get; set; }

        public override string Title
        {
            get
            {
                return _wizardContext.IsEdit ? "Edit Sync" : "Create Sync";
            }
        }

        public override IWizardPage NextPage { get; set; }

        /// <summary>
        /// A failing Update or Add is shown as an error, and the dialog then stays open.
        /// </summary>
        private async void OnGoNext()
        {
            // Nothing awaits this async void handler. Model reads Item.Model, so it carries the
            // folders the first page wrote.
            try
            {
                if (_wizardContext.IsEdit)
                {
                    await RequestsService.Update(_wizardContext.Model);
                }
                else
                {
                    await RequestsService.Add(_wizardContext.Model);
                }
            }
            catch (System.Exception ex)
            {
                // The error dialog is shown on the root dialog under this page's title, and the
                // return skips CloseDialog.
                await GetRootDialog().ShowDialog(ex.ErrorV2(Title));
                return;
            }

            CloseDialog(true);
        }

        public override List<MenuItem> Buttons
        {
            get
            {
                // The label follows IsEdit, matching whichever of Update or Add OnGoNext will
                // call.
                var item = MenuItemFactory.Create(_wizardContext.IsEdit ? "UPDATE" : "CREATE", GoNextCommand);

                item.SetValue(ButtonExtensions.ButtonColorProperty, ButtonColor.Primary);

                return new List<MenuItem>
                {
                    item,
                };
            }
        }
    }
}
