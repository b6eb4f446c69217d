/*
 * Settings section keeping the list of local app entries. The setter skips notification when
 * handed the same list reference. AddApp and RemoveApp edit the list in place and then notify,
 * since in-place edits would otherwise go unannounced.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsLocalApps : SettingsBase
    {
        private List<LocalAppEntry> _localApps;

        public SettingsLocalApps()
        {
        }

        public List<LocalAppEntry> LocalApps
        {
            get => _localApps ?? (_localApps = new List<LocalAppEntry>());
            set
            {
                if (Equals(value, _localApps)) return;
                _localApps = value;
                OnPropertyChanged(nameof(LocalApps));
            }
        }

        public void AddApp(LocalAppEntry model)
        {
            LocalApps.Add(model);
            OnPropertyChanged(nameof(LocalApps));
        }

        public void RemoveApp(LocalAppEntry model)
        {
            // Notifies even when the entry was not found and nothing was removed.
            LocalApps.Remove(model);
            OnPropertyChanged(nameof(LocalApps));
        }
    }
}
