/*
 * Settings section with two independent pop-up notification switches, one for showing in-app and
 * one for playing a sound, both off until set. Each getter stores false on first read. Each setter
 * raises change notification on every assignment without comparing to the old value.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;
using System.Diagnostics.CodeAnalysis;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsPopupNotifications : SettingsBase
    {
        private bool? _soundForPopupNotificationsEnabled;
        private bool? _popupNotificationsShowInApp;

        public SettingsPopupNotifications()
        {
        }

        public bool PopupNotificationsShowInApp
        {
            get => _popupNotificationsShowInApp ?? (_popupNotificationsShowInApp = false).Value;
            set
            {
                _popupNotificationsShowInApp = value;
                OnPropertyChanged(nameof(PopupNotificationsShowInApp));
            }
        }

        public bool SoundForPopupNotificationsEnabled
        {
            get => _soundForPopupNotificationsEnabled ?? (_soundForPopupNotificationsEnabled = false).Value;
            set
            {
                _soundForPopupNotificationsEnabled = value;
                OnPropertyChanged(nameof(SoundForPopupNotificationsEnabled));
            }
        }
    }
}
