/*
 * Asks the user to confirm a share, with an option to stop asking. Continue closes with true, and
 * if DontShowAgain is ticked it first turns off ShowConfirmationDialog in the share settings.
 * Cancel and Esc close with false and leave the settings unchanged.
 */
using System.Windows.Input;
using NeatView.Misc;
using NeatView.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.Views;

namespace DalmeLio.Dialogs.ViewModels
{
	public class ShareConfirmationDialogViewModel : DialogViewModel<ShareConfirmationDialog>
	{
		private bool dontShow;
		private ISettingsService settingsService;

		public ShareConfirmationDialogViewModel()
		{
		}

		public ISettingsService SettingsService
		{
			get => settingsService;
			set => settingsService = value;
		}

		public bool DontShowAgain
		{
			get => dontShow;
			set
			{
				if (value == dontShow)
					return;

				dontShow = value;
				RaisePropertyChanged(nameof(DontShowAgain));
			}
		}

		public ICommand ContinueCommand { get => new DelegateCommand(ContinueRequest); }

		public ICommand CancelCommand { get => new DelegateCommand(CancelRequest); }

		protected override ICommand EscCommand { get => CancelCommand; }

		private void ContinueRequest()
		{
			if (DontShowAgain)
			{
				// SettingsService must be set for this write, and this path never turns the
				// confirmation back on.
				SettingsService.GetSettings<SettingsShare>().ShowConfirmationDialog = false;
			}

			CloseDialog(true);
		}

		private void CancelRequest() => CloseDialog(false);
	}
}
