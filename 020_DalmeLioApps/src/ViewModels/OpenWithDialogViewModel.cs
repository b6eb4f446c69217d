/*
 * Runs the open-with or open-as dialog for a single file. On load it fetches candidate apps on a
 * background task while a busy sub-dialog waits on that task, fills AppsList and shows it through
 * a grouped, sorted and filtered collection view. When the user confirms, OnOpen can store the
 * chosen app as the association for the file extension before closing with success. Entries whose
 * display name starts with the host mount prefix are hidden by the view filter, skipped by
 * ChooseAppCommand and ignored by HasNoAppsAvailable. The _loading flag keeps the dialog from
 * closing until loading has ended plus a short delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using DalmeLio.Apps.Settings;
using DalmeLio.Apps.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Apps.ViewModels
{
	public class OpenWithDialogViewModel : DialogViewModel<OpenWithDialog>
	{
		private readonly FileEntryBase _file;
		/// <summary>
		/// View hides the remember option, and ViewOrEdit switches the titles and button text to
		/// the open-as strings.
		/// </summary>
		private readonly OpenType _openType;
		/// <summary>
		/// Compared with the full type name from GetType().ToString(), not with the short class
		/// name.
		/// </summary>
		private readonly string _appTypeToExclude;
		private bool _alwaysUseThisApp;
		private OpenWithAppEntryViewModel _selectedApp;
		private ICollectionView _apps;
		private ObservableCollection<OpenWithAppEntryViewModel> _appsList;
		private readonly string _extension;
		private RelayCommand _openCommand;
		private RelayCommand _cancelCommand;
		private bool _hideRememberOption;
		private bool _disableLocalApps;
		/// <summary>
		/// Starts true so the dialog cannot be closed from construction until OnLoaded finishes.
		/// </summary>
		private bool _loading = true;

		public OpenWithDialogViewModel(FileEntryBase file, OpenType openType, string appTypeToExclude = null)
		{
			_file = file;
			_openType = openType;
			_appTypeToExclude = appTypeToExclude;
			_extension = _file.Extension;

			// Open is enabled only while an app is selected. The SelectedApp setter re-raises
			// CanExecuteChanged.
			OpenCommand = new RelayCommand(OnOpen, IsOpenEnabled);
			CancelCommand = new RelayCommand(OnCancel);
			AppsList = new ObservableCollection<OpenWithAppEntryViewModel>();
			AppsView = CollectionViewSource.GetDefaultView(AppsList);
			// Default apps come first in their own group, then local apps, then higher Priority.
			// For example, among non-default apps a local app with priority 1 sorts before a
			// remote app with priority 5.
			AppsView.GroupDescriptions.Add(new PropertyGroupDescription("IsDefault"));
			AppsView.SortDescriptions.Add(new SortDescription("IsDefault", ListSortDirection.Descending));
			AppsView.SortDescriptions.Add(new SortDescription("App." + nameof(AppBase.IsLocalApp), ListSortDirection.Descending));
			AppsView.SortDescriptions.Add(new SortDescription("App." + nameof(AppBase.Priority), ListSortDirection.Descending));
			AppsView.Filter += HideRemoteMounts;

			if (_openType == OpenType.View)
			{
				// currently you cant change open with app for view behavior
				HideRememberOption = true;
			}
		}

		private bool HideRemoteMounts(object item)
		{
			OpenWithAppEntryViewModel app = (OpenWithAppEntryViewModel)item;
			// Entries with a null DisplayName are kept, because the comparison only excludes an
			// explicit true.
			if (app.DisplayName?.StartsWith(Strings.HostMountPrefix) == true)
			{
				return false;
			}

			return true;
		}

		public override string Title
		{
			get
			{
				// Every open type except ViewOrEdit uses the open-with texts.
				if (_openType != OpenType.ViewOrEdit)
				{
					return Loc.Get(Strings.OpenWithDialogTitle);
				}
				return Loc.Get(Strings.OpenAsDialogTitle);
			}
		}

		public string SubmitButtonTitle
		{
			get
			{
				if (_openType != OpenType.ViewOrEdit)
				{
					return Loc.Get(Strings.OpenWithDialogSubmitButton);
				}
				return Loc.Get(Strings.OpenAsDialogSubmitButton);
			}
		}

		public string SubTitle
		{
			get
			{
				if (_openType != OpenType.ViewOrEdit)
				{
					return string.Format(Loc.Get(Strings.OpenWithDialogSubTitle), Extension);
				}
				return string.Format(Loc.Get(Strings.OpenAsDialogSubTitle), Extension);
			}
		}

		private ObservableCollection<OpenWithAppEntryViewModel> AppsList
		{
			get { return _appsList; }
			set { _appsList = value; }
		}

		public ICollectionView AppsView
		{
			get { return _apps; }
			private set
			{
				if (Equals(value, _apps))
				{
					return;
				}
				_apps = value;
				RaisePropertyChanged(nameof(AppsView));
			}
		}

		public OpenWithAppEntryViewModel SelectedApp
		{
			get
			{
				return _selectedApp;
			}
			set
			{
				_selectedApp = value;

				// An app without a name cannot be stored as an association, so the remember flag
				// is cleared and the change is announced.
				if (value == null || value.App?.GetName() == null)
				{
					// we dont want to always open this app when choosing local apps or hosts
					_alwaysUseThisApp = false;
					RaisePropertyChanged(() => AlwaysUseThisApp);
				}

				RaisePropertyChanged(() => SelectedApp);
				OpenCommand.RaiseCanExecuteChanged();
			}
		}

		public bool AlwaysUseThisApp
		{
			get
			{
				return _alwaysUseThisApp;
			}
			set
			{
				// Ignored while no named app is selected, so a checkbox bound to this property
				// falls back to false.
				if (SelectedApp?.App?.GetName() == null)
				{
					// we dont want to always open this app when choosing local apps or hosts
					return;
				}

				_alwaysUseThisApp = value; 
			}
		}

		public string Extension => _extension;

		public RelayCommand OpenCommand
		{
			get
			{
				return _openCommand;
			}

			set
			{
				_openCommand = value;
			}
		}

		public RelayCommand CancelCommand
		{
			get
			{
				return _cancelCommand;
			}

			set
			{
				_cancelCommand = value;
			}
		}

		public bool HideRememberOption
		{
			get
			{
				return _hideRememberOption;
			}

			set
			{
				_hideRememberOption = value;
			}
		}

		public bool DisableLocalApps
		{
			get
			{
				return _disableLocalApps;
			}

			set
			{
				_disableLocalApps = value;
			}
		}

		public ICommand ChooseAppCommand => new DelegateCommand(
			() =>
			{
				// Takes the first usable entry in AppsList order rather than the view's sort
				// order. Because GetOpenWithApps orders default apps first, this is a default app
				// when one exists, and the dialog then opens with it at once.
				SelectedApp = System.Linq.Enumerable.FirstOrDefault(AppsList, a => a.DisplayName?.StartsWith(Strings.HostMountPrefix) != true);
				if (SelectedApp != null)
				{
					OnOpen();
				}
			});

		public bool HasNoAppsAvailable
		{
			get
			{
				// Also returns true for an empty list.
				foreach (OpenWithAppEntryViewModel app in AppsList)
				{
					if (app.DisplayName?.StartsWith(Strings.HostMountPrefix) != true)
					{
						return false;
					}
				}

				return true;
			}
		}

		protected override Task OnClosing(System.ComponentModel.CancelEventArgs args)
		{
			// Closing is refused while the app list is loading or during the grace delay.
			if (_loading)
			{
				args.Cancel = true;
			}
			return base.OnClosing(args);
		}

		protected override async Task OnLoaded()
		{
			ExceptionDispatchInfo capturedException = null;
			try
			{
				// Only building the list runs on the thread pool. AppsList is filled after the
				// await, back on the caller's context.
				Task<List<OpenWithAppEntryViewModel>> loadApps = Task.Run(GetOpenWithApps);
				IsBusy = true;
				var busyDialog = new BusyDialogViewModel { TaskToWait = loadApps };
				// Not awaited, because the busy dialog watches loadApps itself while this method
				// awaits the same task.
				Dialog.SubDialogOverlay.ShowDialog(busyDialog, false);
				try
				{
					// use 'await' without accessing the Result property, this is much better for exceptions to propagate
					List<OpenWithAppEntryViewModel> result = await loadApps;
					foreach (OpenWithAppEntryViewModel app in result)
					{
						AppsList.Add(app);
					}
					RaisePropertyChanged(() => HasNoAppsAvailable);
					AppsView.Refresh();
				}
				catch (Exception)
				{
					// A failed app lookup is reported and the dialog is closed instead of showing
					// an empty list.
					await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.Error(null, Strings.FailedToOpenApps, Strings.FailedToOpenAppsText), false);
					await CloseDialog(true);
				}
			}
			catch (Exception e)
			{
				// Errors from the failure handling are kept until _loading has been reset, so the
				// dialog does not stay unclosable. ExceptionDispatchInfo rethrows them with their
				// original stack trace.
				capturedException = ExceptionDispatchInfo.Capture(e);
			}
			IsBusy = false;

			// prevent closing if base just loaded
			await Task.Delay(500);
			_loading = false;

			if (capturedException != null)
			{
				capturedException.Throw();
			}
		}

		private void OnOpen()
		{
			// remember this selection
			if (AlwaysUseThisApp)
			{
				SettingsApps settings = SettingsProvider.Instance.GetSettings<SettingsApps>();
				settings.SetAssociatedApp(_file.Extension, SelectedApp.App.GetName());
			}

			// success
			CloseDialog(true);
		}

		private bool IsOpenEnabled()
		{
			return SelectedApp != null;
		}

		private void OnCancel()
		{
			CloseDialog(false);
		}

		private List<OpenWithAppEntryViewModel> GetOpenWithApps()
		{
			// Apps are ordered with defaults first, then local apps are removed when
			// DisableLocalApps is set, the excluded type is dropped, and IsDefault is evaluated
			// again for each entry.
			List<OpenWithAppEntryViewModel> list = AppsManager.Instance.GetAppsToOpenFile(_file, _openType)
				.OrderByDescending(a => a.IsDefault(_file))
				.Where(a => !DisableLocalApps || !a.IsLocalApp)
				.Where(a => a.GetType().ToString() != _appTypeToExclude)
				.Select(a => new OpenWithAppEntryViewModel(a)
				{
					IsDefault = a.IsDefault(_file)
				})
				.ToList();

			return list;
		}
	}
}
