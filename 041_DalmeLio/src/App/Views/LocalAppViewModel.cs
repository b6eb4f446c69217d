/*
 * View model that wraps one local app entry for display and editing. It reads the path from the
 * entry, derives a file name and a shell icon from it, and writes setter changes back to the
 * entry. Every property change notification first saves the shared settings object, so edits are
 * stored right away.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using GalaSoft.MvvmLight;

namespace App.Views
{
    public sealed class LocalAppViewModel : ViewModelBase
    {
        public LocalAppViewModel(SettingsLocalApps settings, LocalAppEntry la)
        {
            _settings = settings;
            _la = la;
        }

        public LocalAppEntry Model => _la;
        public string Path => Model.Path;
        public string FileName => GetFileName();
        /// <summary>
        /// Returns only the file part, e.g. "C:\Tools\app.exe" gives "app.exe". Any exception from
        /// path parsing yields an empty string.
        /// </summary>
        private string GetFileName()
        {
            try
            {
                return System.IO.Path.GetFileName(Path);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public string AdditionalArguments
        {
            get { return Model.AdditionalArguments; }
            set
            {
                if (value == Model.AdditionalArguments) return;
                Model.AdditionalArguments = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Recomputed on each read, so the icon is extracted again every time a binding asks for
        /// it.
        /// </summary>
        public ImageSource Image => GetIconImage(Path);

        public List<string> Notifications
        {
            get => Model.Notifications;
            set
            {
                // List does not override Equals, so only the same list instance counts as
                // unchanged.
                if (Equals(value, Model.Notifications)) return;
                Model.Notifications = value;
                RaisePropertyChanged(nameof(Notifications));
            }
        }

        private static ImageSource GetIconImage(string file)
        {
            try
            {
                var icon = Icon.ExtractAssociatedIcon(file);
                return icon == null ? null : Imaging.CreateBitmapSourceFromHIcon(icon.Handle,
                    new Int32Rect(0, 0, icon.Width, icon.Height),
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception e)
            {
                // A missing or unreadable file gives no image instead of an error.
                return null;
            }
        }

        public override void RaisePropertyChanged(string propertyName = null)
        {
            _settings.Save();
            base.RaisePropertyChanged(propertyName);
        }

        readonly SettingsLocalApps _settings;
        readonly LocalAppEntry _la;
    }
}
