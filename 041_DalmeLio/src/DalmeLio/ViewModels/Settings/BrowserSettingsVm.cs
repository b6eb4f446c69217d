/*
 * Browser settings page over SettingsBrowser, mostly properties that pass values straight through
 * to it, plus cache upkeep. A label-to-view map feeds the default-view picker and is rebuilt
 * whenever the current locale raises an indexer change. The preview cache size is measured on disk
 * on each read. Two commands clear caches: one deletes preview files and then refreshes the size,
 * the other calls the storage caching service on a background thread and reports the result in a
 * dialog.
 */
using System.Collections.Generic;
using NeatView.Controls;
using System.Windows.Input;
using NeatView.Misc;
using System;
using System.ComponentModel;
using DalmeLio.Core.Base;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.ViewModels;
using System.IO;
using System.Linq;
using DalmeLio.Browser;
using System.Threading.Tasks;
using System.Windows;
using App.Views;
using Autofac;

namespace DalmeLio.ViewModels.Settings
{
    public class BrowserSettingsVm : SettingsPageDialogViewModel<BrowserSettingsView, SettingsBrowser>
    {
        private Dictionary<string, KnownView> _defaultViews;

        /// <summary>
        /// The constructor builds the localized map and subscribes to locale changes on
        /// Loc.Current.
        /// </summary>
        public BrowserSettingsVm()
        {
            // Keys are translated labels, so if two labels translate to the same text, the
            // collection initializer throws an ArgumentException.
            DefaultViews = new Dictionary<string, KnownView>
            {
                { Loc.Get("KnownViewDetailsContent"), KnownView.Details },
                { Loc.Get("KnownViewTilesContent"),   KnownView.Tiles },
                { Loc.Get("KnownViewIconsContent"),   KnownView.Icons },
            };

            ((INotifyPropertyChanged)Loc.Current).PropertyChanged += OnLocaleChanged;
        }

        public override object Icon => FlatIcon.Get("magnifier");

        public Dictionary<string, KnownView> DefaultViews { get => _defaultViews; private set => _defaultViews = value; }

        /// <summary>
        /// Recomputed from disk on every read, with no caching. Returns 0 when the folder is
        /// absent; otherwise it adds up file lengths across all subfolders. For example, 1000 bytes
        /// at the top level and 500 in a subfolder gives 1500.
        /// </summary>
        public long ImagePreviewCacheSize
        {
            get
            {
                var dir = Path.Combine(AppInfoProvider.Instance.TempDir, "PreviewPool");
                if (!Directory.Exists(dir)) return 0;
                var di = new DirectoryInfo(dir);
                return di.EnumerateFiles("*", SearchOption.AllDirectories).Sum(p => p.Length);
            }
        }

        /// <summary>
        /// Only files directly inside PreviewPool are deleted, and each delete that fails is
        /// skipped so the others still run.
        /// </summary>
        public ICommand ClearImagePreviewCacheCommand => new DelegateCommand(async () =>
        {
            var dir = Path.Combine(AppInfoProvider.Instance.TempDir, "PreviewPool");
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir))
                    try { File.Delete(f); }
                    catch { }
            // The size notification is raised after this awaited dialog returns, so the binding
            // then re-reads the size from disk.
            await Dialog.DialogOverlay.ShowDialog(DialogsUtil.Information(Loc.Get("BrowserSetting_Preview_Cleared")), false, null, true, false, default(Thickness));
            RaisePropertyChanged(() => ImagePreviewCacheSize);
        });

        /// <summary>
        /// Resolving the service and clearing the cache both run on the thread pool. An exception
        /// from either is caught after the await and shown as an error dialog.
        /// </summary>
        public ICommand ClearCacheCommand => new DelegateCommand(async () =>
        {
            try
            {
                await Task.Run(() =>
                {
                    var caching = ContainerService.GetContainer()
                        .Resolve<IStorageCachingService>();
                    caching.ClearCache();
                });

                // This dialog is not awaited, so the command completes without waiting for it to
                // close.
                Dialog.DialogOverlay.ShowDialog(DialogsUtil.Information(Loc.Get("BrowserSetting_ClearCache_Complete")), false, null, true, false, default(Thickness));
            }
            catch (Exception)
            {
                Dialog.DialogOverlay.ShowDialog(DialogsUtil.Error(null, null), false, null, true, false, default(Thickness));
            }
        });

        public override string Title => Loc.Get("BrowserSettingsPage_Browser");

        public KnownView DefaultBrowserView
        {
            get => Settings.DefaultBrowserView;
            set
            {
                Settings.DefaultBrowserView = value;
                RaisePropertyChanged(() => DefaultBrowserView);
            }
        }

        /// <summary>
        /// ItemsVirtualizationIsAuto is derived from this value, so it is notified here as well.
        /// </summary>
        public ItemsVirtualization ItemsVirtualization
        {
            get => Settings.ItemsVirtualization;
            set
            {
                Settings.ItemsVirtualization = value;
                RaisePropertyChanged(() => ItemsVirtualization);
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

        private void OnLocaleChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the indexer notification ("Item[]") triggers a rebuild; other property names
            // from Loc.Current are ignored.
            if (e.PropertyName != "Item[]")
                return;

            // The map is replaced rather than edited, and DefaultViews is then raised so bindings
            // pick up the new keys.
            DefaultViews = new Dictionary<string, KnownView>
            {
                { Loc.Get("KnownViewDetailsContent"), KnownView.Details },
                { Loc.Get("KnownViewTilesContent"),   KnownView.Tiles },
                { Loc.Get("KnownViewIconsContent"),   KnownView.Icons },
            };
            RaisePropertyChanged(() => DefaultViews);
        }
    }
}
