/*
 * Backs the browser settings page, where most properties pass straight through to the shared
 * SettingsBrowser object and raise a change notification on write. It also builds a map from
 * localized label to view for the default-view picker, and rebuilds that map when the UI language
 * changes. Finally, it reports and clears the image preview cache kept in the fpweb folder under
 * the app's temp directory, deleting files one at a time, ignoring per-file failures and then
 * showing a completion dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using NeatView.Controls;
using NeatView.Misc;

using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.ViewModels;

using Views;


namespace DalmeLio.ViewModels.Settings
{
	public class BrowserSettingsVm
		  : SettingsPageDialogViewModel<BrowserSettingsView, SettingsBrowser>
	{
		private Dictionary<string, KnownView> defaultViews;


		public BrowserSettingsVm()
			: base()
		{
			// Keys are localized labels and values are the views they select, so the map must be
			// rebuilt whenever the language changes.
			DefaultViews = new Dictionary<string, KnownView>
			{
				{ Loc.Get(nameof(Localization.BrowserView.Folder)), KnownView.NormalView },
				{ Loc.Get(nameof(Localization.BrowserView.Table)), KnownView.TableView },
				{ Loc.Get(nameof(Localization.BrowserView.Preview)), KnownView.PreviewView },
			};

			Loc.Current.PropertyChanged += (sender, e) =>
			{
				// An indexer change ("Item[]") on the localization source is taken as the signal
				// that the localized strings changed; any other property change is ignored.
				if (e.PropertyName != "Item[]")
				{
					return;
				}

				DefaultViews = new Dictionary<string, KnownView>
				{
					{ Loc.Get(nameof(Localization.BrowserView.Folder)), KnownView.NormalView },
					{ Loc.Get(nameof(Localization.BrowserView.Table)), KnownView.TableView },
					{ Loc.Get(nameof(Localization.BrowserView.Preview)), KnownView.PreviewView },
				};

				// The private setter raises nothing itself, so this notification is what makes the
				// picker re-read the new labels.
				RaisePropertyChanged(() => DefaultViews);
			};
		}


		public override object Icon => FlatIcon.Get(GlyphName.WindowTable);

		public Dictionary<string, KnownView> DefaultViews
		{
			get => defaultViews;
			private set => defaultViews = value;
		}

		public long ImagePreviewCacheSize
		{
			get
			{
				// The size is recomputed on every read by walking the folder recursively and
				// summing file lengths in bytes, and a missing folder gives 0. For example, files
				// of 1,024 and 2,048 bytes anywhere under it give 3,072.
				var imgDir = Path.Combine(AppInfoProvider.Instance.TempDir, "fpweb");
				if (!Directory.Exists(imgDir))
				{
					return 0;
				}

				var dir = new DirectoryInfo(imgDir);
				return dir.EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(fi => fi.Length);
			}
		}

		public ICommand ClearImagePreviewCacheCommand => new DelegateCommand(OnClearImagePreviewCache);

		public ICommand ClearCacheCommand => new DelegateCommand(OnClearCache);


		public override string Title => Loc.Get(nameof(Localization.Settings.Browser));

		public KnownView DefaultBrowserView
		{
			get => Settings.DefaultBrowserView;
			set
			{
				Settings.DefaultBrowserView = value;
				RaisePropertyChanged(() => DefaultBrowserView);
			}
		}


		public ItemsVirtualization ItemsVirtualization
		{
			get => Settings.ItemsVirtualization;

			set
			{
				Settings.ItemsVirtualization = value;
				RaisePropertyChanged(() => ItemsVirtualization);
				// ItemsVirtualizationIsAuto is derived from this value, so its notification is
				// raised here too, or controls bound to it would keep the old state.
				RaisePropertyChanged(() => ItemsVirtualizationIsAuto);
			}
		}

		public int VirtualizationThreshold
		{
			get => Settings.VirtualizationThreshold;

			set
			{
				Settings.VirtualizationThreshold = value;
				RaisePropertyChanged(() => VirtualizationThreshold);
			}
		}

		public bool ItemsVirtualizationIsAuto => ItemsVirtualization == ItemsVirtualization.Auto;


		public bool IsShowPreviewOnStoragesWithoutNativeSupport
		{
			get => Settings.IsShowPreviewOnStoragesWithoutNativeSupport;
			set
			{
				Settings.IsShowPreviewOnStoragesWithoutNativeSupport = value;
				RaisePropertyChanged(() => IsShowPreviewOnStoragesWithoutNativeSupport);
			}
		}

		public int MaximumImageSizeForPreview
		{
			get => Settings.MaximumImageSizeForPreview;
			set
			{
				Settings.MaximumImageSizeForPreview = value;
				RaisePropertyChanged(() => MaximumImageSizeForPreview);
			}
		}

		public bool IsTreeViewVisible
		{
			get => Settings.IsTreeViewVisible;
			set
			{
				Settings.IsTreeViewVisible = value;
				RaisePropertyChanged(() => IsTreeViewVisible);
			}
		}

		public bool ShowFolderBackground
		{
			get => Settings.ShowFolderBackground;
			set
			{
				Settings.ShowFolderBackground = value;
				RaisePropertyChanged(() => ShowFolderBackground);
			}
		}


		public bool IsBackupItemPinned
		{
			get => Settings.IsBackupItemPinned;
			set
			{
				Settings.IsBackupItemPinned = value;
				RaisePropertyChanged(() => IsBackupItemPinned);
			}
		}

		public bool IsRecentFilesItemPinned
		{
			get => Settings.IsRecentFilesItemPinned;
			set
			{
				Settings.IsRecentFilesItemPinned = value;
				RaisePropertyChanged(() => IsRecentFilesItemPinned);
			}
		}

		public bool IsFavoritesItemPinned
		{
			get => Settings.IsFavoritesItemPinned;
			set
			{
				Settings.IsFavoritesItemPinned = value;
				RaisePropertyChanged(() => IsFavoritesItemPinned);
			}
		}

		public bool IsScheduledTransferItemPinned
		{
			get => Settings.IsScheduledTransferItemPinned;
			set
			{
				Settings.IsScheduledTransferItemPinned = value;
				RaisePropertyChanged(() => IsScheduledTransferItemPinned);
			}
		}


		private async void OnClearCache()
		{
			try
			{
				// Deletion runs on a thread-pool thread, and only files directly in the folder are
				// removed, while files in subfolders stay.
				await Task.Run(() =>
				{
					var tmpDir = Path.Combine(AppInfoProvider.Instance.TempDir, "fpweb");
					if (!Directory.Exists(tmpDir))
					{
						return;
					}

					foreach (var tmpFile in Directory.GetFiles(tmpDir))
					{
						// Each delete is wrapped on its own so that a locked or vanished file
						// skips only itself and the loop continues.
						try { File.Delete(tmpFile); } catch { }
					}
				});

				Dialog.Overlay.ShowDialog(NeatView.Misc.DialogsUtil.Information(Loc.Get(nameof(Localization.Settings.ClearCacheCompleted))));
			}
			catch (Exception)
			{
				// Only errors outside the per-file deletes reach this point, such as listing the
				// folder failing.
				Dialog.Overlay.ShowDialog(NeatView.Misc.DialogsUtil.Error(null, "An unexpected error occurred while clearing image preview cache:", "Plese resolve the issue and try again."));
			}
		}

		private async void OnClearImagePreviewCache()
		{
			// This runs on the calling thread and awaits the dialog before raising
			// ImagePreviewCacheSize, so the size is recomputed after the user dismisses the
			// message.
			var tmpDir = Path.Combine(AppInfoProvider.Instance.TempDir, "fpweb");
			if (Directory.Exists(tmpDir))
			{
				foreach (var tmpFile in Directory.GetFiles(tmpDir))
				{
					try { File.Delete(tmpFile); } catch { }
				}
			}

			await Dialog.Overlay.ShowDialog(NeatView.Misc.DialogsUtil.Information(Loc.Get(nameof(Localization.Settings.ClearCacheCompleted))));
			RaisePropertyChanged(() => ImagePreviewCacheSize);
		}
	}
}
