/*
 * Builds the settings dialog's page list in a fixed order. Pages exported by account providers are
 * gathered into one Accounts group, which is placed before the browser page; a debug page is added
 * last when allowed. Margins are refreshed once the list is final. The dialog can also be switched
 * to a page given its type, including a page nested inside a group.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Misc;
using DalmeLio.ViewModels.Settings.Backup;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Settings
{
	public class SettingsDialogViewModel : SettingsPageViewModel
	{
		public SettingsDialogViewModel()
		{
			// The order here is the order of the tabs.
			Items = new ObservableCollection<DialogViewModel>
			{
				new CommonSettingsVm().BuildUp(),
				new BackupBehaviorSettingsVm().BuildUp(),
				new BackupNotificationsSettingsVm().BuildUp(),
				new EmailSettingsViewModel().BuildUp(),
				new TelegramSettingsPage().BuildUp(),
				new BrowserSettingsVm().BuildUp(),
				new TransferSettingsVm().BuildUp(),
				new LicenseSettingsVm().BuildUp()
			};

			var parentVm = BuildParentVm();
			if (parentVm != null)
			{
				var browserVm = Items.OfType<BrowserSettingsVm>().FirstOrDefault();
				// The group goes just before the browser page. Without one, it goes before the
				// last item: with these eight pages that is index 7, ahead of the license page.
				int index = browserVm != null ? Items.IndexOf(browserVm) : Items.Count - 1;
				Items.Insert(index, parentVm);
			}

			if (DalmeLio.Core.Base.Global.AllowDebugSettings)
			{
				Items.Add(new DebugSettingsVm().BuildUp());
			}

			// Runs after every insertion so that it sees the final list.
			RefreshMarginsMap(Items);
		}

		/// <summary>
		/// Creates ParentSettingsDialogViewModel that groups all account-specific settings VMs.
		/// Returns null if no account providers have custom settings.
		/// </summary>
		static ParentSettingsDialogViewModel BuildParentVm()
		{
			// Builds the Accounts group, or returns null when no provider exports a settings page,
			// so no empty group is added.
			var items = new ObservableCollection<DialogViewModel>();

			// Codes are made distinct so a provider with several account types adds one page.
			foreach (var providerId in DalmeLio.Core.Base.AccountsProvider.Instance.AccountTypes.Select(t => t.GetCode()).Distinct())
			{
				var type = DalmeLio.Core.Base.AccountsProvider.Instance.GetServiceExportedType(providerId, Literals.AccountSettingsVm);
				if (type == null)
				{
					continue;
				}

				// The exported type needs a parameterless constructor, and an instance that is not
				// a DialogViewModel is skipped.
				var vm = Activator.CreateInstance(type) as DialogViewModel;
				if (vm == null)
				{
					continue;
				}

				vm.BuildUp();
				items.Add(vm);
			}

			if (items.Count == 0)
			{
				return null;
			}

			return new ParentSettingsDialogViewModel(Literals.Accounts, items).BuildUp();
		}

		protected override async Task OnReLoaded()
		{
			(Dialog.TabControl.SelectedContent as DalmeLio.Dialogs.ViewModels.ISettingsPage)?.RaiseReloaded();
			// The reload is passed to the selected tab's page first, and only when that page
			// implements ISettingsPage.
			await base.OnReLoaded();
		}

		public void SelectSection(Type settingsPageType)
		{
			if (Dialog.TabControl == null)
			{
				return;
			}

			// Types match exactly, so a subclass of the requested page does not count as a match.
			var tabItems = Dialog.TabControl.Items.OfType<DialogViewModel>();

			// Search top-level items first
			var target = tabItems.FirstOrDefault(x => x.GetType() == settingsPageType);

			// Then search inside parent groups (e.g. Accounts)
			if (target == null)
			{
				foreach (var parent in tabItems.OfType<ParentSettingsDialogViewModel>())
				{
					target = parent.Items.FirstOrDefault(x => x.GetType() == settingsPageType);
					if (target != null)
					{
						// A nested page is not itself a tab, so its group's tab is selected
						// instead.
						target = parent;
						break;
					}
				}
			}

			// An unknown type leaves the current selection as it is.
			if (target != null)
			{
				Dialog.TabControl.SelectedIndex = Dialog.TabControl.Items.IndexOf(target);
			}
		}
	}
}
