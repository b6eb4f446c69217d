/*
 * Backs a browser settings page whose properties read and write straight through to the shared
 * browser settings object, raising a change notification after each write. It also reports the
 * on-disk size of the image preview cache folder under the app temp directory. A command deletes
 * the cache files, then re-raises the size so the view recomputes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Resources;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Settings
{
    public class BrowserSettingsPageViewModel : DialogViewModel<DialogButtons>
    {
        private readonly SettingsBrowser _Settings;
        private readonly Dictionary<string, KnownView> _DefaultViewItems;

        public BrowserSettingsPageViewModel()
        {
            // Maps display labels to views so a picker can show text while binding the chosen
            // KnownView.
            _DefaultViewItems = new Dictionary<string, KnownView>()
            {
                [AppStrings.LABEL__VIEW_LIST] = KnownView.ListView,
                [AppStrings.LABEL__VIEW_PREVIEW] = KnownView.PreviewView,
                [AppStrings.LABEL__VIEW_ALBUM] = KnownView.AlbumView,
            };

            _Settings = SettingsProvider.Instance.GetSettings<SettingsBrowser>();
        }

        public Dictionary<string, KnownView> DefaultViews => _DefaultViewItems;

        /// <summary>
        /// Recomputed on every read: 0 when the folder is missing, else the byte sum of files at
        /// every depth, for example files of 1000 and 2500 bytes give 3500.
        /// </summary>
        public long ImagePreviewCacheSize
        {
            get
            {
                string dir = Path.Combine(AppInfoProvider.Instance.TempDir, CoreConstants.DIRNAME__IMAGE_PREVIEW_CACHE);

                if (!Directory.Exists(dir))
                    return 0;

                var dirInfo = new DirectoryInfo(dir);

                return dirInfo
                    .EnumerateFiles("*", SearchOption.AllDirectories)
                    .Sum(fi => fi.Length);
            }
        }

        public override string Title => AppStrings.MESSAGE__BROWSER_SETTINGS_PAGE;

        public KnownView DefaultBrowserView
        {
            get => _Settings.DefaultBrowserView;

            set
            {
                _Settings.DefaultBrowserView = value;
                RaisePropertyChanged(() => DefaultBrowserView);
            }
        }

        public bool IsShowPreviewOnStoragesWithoutNativeSupport
        {
            get => _Settings.IsShowPreviewOnStoragesWithoutNativeSupport;
            set
            {
                _Settings.IsShowPreviewOnStoragesWithoutNativeSupport = value;
                RaisePropertyChanged(() => IsShowPreviewOnStoragesWithoutNativeSupport);
            }
        }

        public int MaximumImageSizeForPreview
        {
            get { return _Settings.MaximumImageSizeForPreview; }

            set
            {
                _Settings.MaximumImageSizeForPreview = value;
                RaisePropertyChanged(() => MaximumImageSizeForPreview);
            }
        }

        public bool IsTreeViewVisible
        {
            get => _Settings.IsTreeViewVisible;

            set
            {
                _Settings.IsTreeViewVisible = value;
                RaisePropertyChanged(() => IsTreeViewVisible);
            }
        }

        public ICommand ClearImagePreviewCacheCommand =>
            new DelegateCommand(async () =>
            {
                string dir = Path.Combine(AppInfoProvider.Instance.TempDir, CoreConstants.DIRNAME__IMAGE_PREVIEW_CACHE);

                if (Directory.Exists(dir))
                {
                    // Without a search option this lists only top-level files, so files in
                    // subfolders stay in place and still count toward ImagePreviewCacheSize.
                    string[] files = Directory.GetFiles(dir);

                    foreach (string file in files)
                    {
                        // Each failed delete is ignored so one locked file does not stop the rest.
                        try
                        {
                            File.Delete(file);
                        }
                        catch { }
                    }
                }

                // The notice shows even when the folder did not exist.
                await Dialog!.ShowDialog(
                    DialogsUtil.Information(AppStrings.MESSAGE__CACHE_CLEARED)
                );

                // The size has no setter, so this notification makes bindings re-read the folder
                // total.
                RaisePropertyChanged(() => ImagePreviewCacheSize);
            });

    }
}
