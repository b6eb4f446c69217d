/*
 * Settings section with a single app-lock flag that defaults to true.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;
using System.Diagnostics.CodeAnalysis;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsAppLock : SettingsBase
    {
        private bool? _lockOnHideToTray;

        public SettingsAppLock()
        {
        }

        public bool LockOnHideToTray
        {
            // An unset field becomes true on first read. The setter raises change notification
            // even when the value is unchanged.
            get => _lockOnHideToTray ?? (_lockOnHideToTray = true).Value;
            set
            {
                _lockOnHideToTray = value;
                OnPropertyChanged(nameof(LockOnHideToTray));
            }
        }
    }
}
