/*
 * Settings page for the NAS module: it gives the page its localized title and a 16x16 icon, and
 * passes its two switches straight through to the NasSettings instance held by the base page.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.ViewModels;
using GalaSoft.MvvmLight;
using NAS.Settings;

namespace NAS.Settings
{
    public class StorageSettingsPage : SettingsPageDialogViewModel<StorageSettingsPageView, NasSettings>
    {
        public StorageSettingsPage()
        {
        }

        #region Base Properties

        public override string Title { get { return Loc.Get("StorageSection"); } }

        /// <summary>
        /// Any failure while building the image, such as a missing resource, makes the page show no
        /// icon instead of throwing.
        /// </summary>
        public override object Icon
        {
            get
            {
                try
                {
                    return new Image
                    {
                        Width = 16,
                        Height = 16,
                        Source = new BitmapImage(new Uri(@"NAS/hard-drive-3-16x16.png", UriKind.Absolute))
                    };
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// A write goes to Settings, which raises its own change event, and then the page raises
        /// one for the view's binding.
        /// </summary>
        public bool DeleteToRecycleBin
        {
            get { return Settings.DeleteToRecycleBin; }
            set
            {
                Settings.DeleteToRecycleBin = value;
                RaisePropertyChanged(() => DeleteToRecycleBin);
            }
        }
        public bool ShowHiddenFiles
        {
            get { return Settings.ShowHiddenFiles; }
            set
            {
                Settings.ShowHiddenFiles = value;
                RaisePropertyChanged(() => ShowHiddenFiles);
            }
        }
        #endregion
    }
}
