/*
 * Last wizard page: shows the name and next launch and submits the item built by the earlier pages
 * through the requests service. In edit mode it sends the edited Model together with OldModel to
 * Update; otherwise it calls Add and passes whether to run at once. A missing name and any service
 * error are both recorded as errors on Name, which disables SubmitCommand through HasErrors. The
 * dialog closes only after a successful call.
 */
using DalmeLio.Core.Misc;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Requests.Services;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using DalmeLio.BackupSync.Views.FolderNotifications;
using DalmeLio.Core.Base;
using NeatView.Controls;
using NeatView.Extent;
using NeatView.Misc;

namespace DalmeLio.BackupSync.ViewModels.FolderNotifications.Wizard
{
    internal class FolderNotificationFinalizePageWizardVm : WizardPageDialogViewModel<FolderNotificationFinalizePageWizardDialog>, IWizardPage
    {
        private readonly FolderNotificationAddNewWizardContext _wizardContext;
        private bool _runImmediately;

        public FolderNotificationFinalizePageWizardVm(FolderNotificationAddNewWizardContext wizardContext)
        {
            _wizardContext = wizardContext;
            SubmitCommand = new DelegateCommand(OnSubmit, () => !HasErrors);
            Vm = wizardContext.FolderNotificationItem;
        }

        public FolderNotificationItemVm Vm { get; }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public IFolderNotificationRequestsService FolderNotificationRequestsService { get; set; }

        [Obfuscation(Exclude = true, Feature = "renaming")]
        public DelegateCommand SubmitCommand { get; set; }

        public override string Title
        {
            get
            {
                if (!_wizardContext.IsEdit)
                {
                    return "Create Folder Notification (3/3)";
                }

                return "Edit Folder Notification (3/3)";
            }
        }

        public override IWizardPage NextPage { get; set; }

        public bool IsCreation
        {
            get { return !_wizardContext.IsEdit; }
        }

        /// <summary>
        /// Passed only to Add. In edit mode it still changes the NextLaunch text but not what is
        /// submitted. It also raises NextLaunch because that text depends on it.
        /// </summary>
        public bool RunImmediately
        {
            get
            {
                return _runImmediately;
            }

            set
            {
                if (value == _runImmediately)
                {
                    return;
                }

                _runImmediately = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NextLaunch);
            }
        }

        /// <summary>
        /// RunImmediately is checked first, then a manual launch type, and otherwise the item's
        /// computed next launch is formatted as a date. For example, an automatic daily item with
        /// RunImmediately ticked shows "Immediately".
        /// </summary>
        public string NextLaunch
        {
            get
            {
                if (RunImmediately)
                {
                    return "Immediately";
                }

                if (Vm.LaunchType == FolderNotificationLaunchType.Manual)
                {
                    return "Triggered manually";
                }

                return DalmeLio.Core.Base.Utils.FormatDate(Vm.NextLaunch);
            }
        }

        public string Name
        {
            get
            {
                return Vm.Name;
            }

            set
            {
                if (value == Vm.Name)
                {
                    return;
                }

                // The value is stored even when blank, so it is the recorded error, not the
                // setter, that keeps an empty name from being submitted.
                Vm.Name = value;

                if (string.IsNullOrWhiteSpace(value))
                {
                    AddError(nameof(Name), "Name is required");
                }
                else
                {
                    ClearErrors(nameof(Name));
                }

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The name is checked again at submit time because the setter validates only on changes,
        /// as with a name that was never touched. A service exception's message is attached to
        /// Name, which keeps submit disabled until Name is changed to a non-blank value.
        /// </summary>
        private async void OnSubmit()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                AddError(nameof(Name), "Name is required");
                return;
            }

            ClearErrors(nameof(Name));

            try
            {
                if (_wizardContext.IsEdit)
                {
                    await FolderNotificationRequestsService.Update(_wizardContext.Model, _wizardContext.OldModel);
                }
                else
                {
                    await FolderNotificationRequestsService.Add(_wizardContext.Model, RunImmediately);
                }
            }
            catch (Exception ex)
            {
                AddError(nameof(Name), ex.Message);
                return;
            }

            CloseDialog(true);
        }

        /// <summary>
        /// A single button, labelled UPDATE in edit mode and CREATE otherwise, bound to
        /// SubmitCommand and coloured green.
        /// </summary>
        public override List<MenuItem> Buttons
        {
            get
            {
                var ret = MenuItemFactory.Create(_wizardContext.IsEdit ? "UPDATE" : "CREATE", SubmitCommand);
                ret.SetValue(ButtonExtensions.ButtonColorProperty, NeatView.Enum.ButtonColor.Green);
                return new List<MenuItem>
                {
                    ret
                };
            }
        }
    }
}
