/*
 * The last wizard page, which asks for a name and an optional immediate run and then saves. Submit
 * checks the name, calls Update with both the new and old models in edit mode, or calls Add with
 * the run flag when creating. It closes the dialog only after the service call succeeds. A failure
 * message is shown as an error on Name, and the page stays open.
 */
using System.Collections.Generic;
using System.Reflection;
using DalmeLio.BackupSync.Views.Backup;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Services;
using NeatView.Enum;
using NeatView.Extent;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup.Wizard
{
	internal class FinalizePageWizardVm : WizardPageDialogViewModel<FinalizePageWizardDialog>, IWizardPage
	{
		private readonly AddNewWizardContext _wizardContext;
		private bool _runImmediately;
		public FinalizePageWizardVm(AddNewWizardContext wizardContext)
		{
			_wizardContext = wizardContext;
			// Disabled while any validation error is registered, for example an empty Name.
			SubmitCommand = new DelegateCommand(OnSubmit, () => !HasErrors);
			Vm = wizardContext.BackupItem;
		}
		public BackupItemVm Vm { get; }
		[Obfuscation(Exclude = true, Feature = "renaming")]
		public IBackupRequestsService BackupRequestsService { get; set; }
		[Obfuscation(Exclude = true, Feature = "renaming")]
		public DelegateCommand SubmitCommand { get; set; }
		public override string Title => _wizardContext.IsEdit ? Loc.Get("Backup.Wizard.Title.Edit3") : Loc.Get("Backup.Wizard.Title.Create3");
		public override IWizardPage NextPage { get; set; }
		public bool IsCreation => !_wizardContext.IsEdit;
		/// <summary>
		/// Also raises NextLaunch, because that text depends on this flag.
		/// </summary>
		public bool RunImmediately { get { return _runImmediately; } set { if (value == _runImmediately) { return; } _runImmediately = value; RaisePropertyChanged(); RaisePropertyChanged(() => NextLaunch); } }
		public string NextLaunch {
			get {
				// Precedence: immediate run first, then manual launch, then the scheduled time,
				// formatted.
				if (RunImmediately) {
					return Loc.Get("Backup.Wizard.Finalize.NextRun.Immediately");
				}
				return Vm.LaunchType == LaunchType.Manual ? Loc.Get("Backup.Wizard.Finalize.NextRun.Manual") : DalmeLio.Core.Base.Utils.FormatDate(Vm.NextLaunch);
			}
		}
		public string Name {
			get { return Vm.Name; }
			set {
				if (value == Vm.Name) {
					return;
				}
				Vm.Name = value;
				if (string.IsNullOrWhiteSpace(value)) {
					AddError(nameof(Name), Loc.Get("Backup.Wizard.Finalize.NameRequired"));
				} else {
					ClearErrors(nameof(Name));
				}
				RaisePropertyChanged();
			}
		}

		private async void OnSubmit()
		{
			// Checked again here, because the Name setter only validates when the value changes,
			// and an untouched empty name has no error recorded.
			if (string.IsNullOrWhiteSpace(Name)) {
				AddError(nameof(Name), Loc.Get("Backup.Wizard.Finalize.NameRequired"));
				return;
			}
			ClearErrors(nameof(Name));

			try {
				if (_wizardContext.IsEdit) {
					// Edits ignore RunImmediately. Only Add receives it.
					await BackupRequestsService.Update(_wizardContext.Model, _wizardContext.OldModel);
				} else {
					await BackupRequestsService.Add(_wizardContext.Model, RunImmediately);
				}
			} catch (System.Exception ex) {
				// The service error is shown under Name, which also disables SubmitCommand until
				// Name is edited to a non-blank value.
				AddError(nameof(Name), ex.Message);
				return;
			}
			CloseDialog(true);
		}

		public override List<MenuItem> Buttons {
			get {
				// A new accent-coloured button is built on every read, labelled Update when
				// editing and Create when adding.
				MenuItem submitButton = MenuItemFactory.Create(_wizardContext.IsEdit ? Loc.Get("Backup.Wizard.Btn.Update") : Loc.Get("Backup.Wizard.Btn.Create"), SubmitCommand);
				submitButton.SetValue(ButtonExtensions.ButtonColorProperty, ButtonColor.Accent);
				return new List<MenuItem>() { submitButton };
			}
		}
	}
}
