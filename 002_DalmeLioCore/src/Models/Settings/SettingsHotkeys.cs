/*
 * Settings section holding a string-to-string map of hotkey overrides, created empty on first
 * read.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;
using System.Collections.Generic;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsHotkeys : SettingsBase
    {
        private Dictionary<string, string> _overrides;

        public SettingsHotkeys()
        {
        }

        public Dictionary<string, string> Overrides
        {
            // Adding entries to the returned dictionary raises no change notification; only
            // assigning a new map does.
            get => _overrides ?? (_overrides = new Dictionary<string, string>());
            set
            {
                _overrides = value;
                OnPropertyChanged(nameof(Overrides));
            }
        }
    }
}
