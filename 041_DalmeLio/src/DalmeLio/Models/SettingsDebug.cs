/*
 * Holds the single debug flag AllowStageBuilds, which is false on first read and raises change
 * notification on every assignment.
 */
using NeatView.Misc;
using DalmeLio.Core.Models;

namespace DalmeLio.Models
{
    public class SettingsDebug : SettingsBase
    {
        private bool? _allowStageBuilds;

        public bool AllowStageBuilds
        {
            get => _allowStageBuilds ?? (_allowStageBuilds = false).Value;
            set
            {
                _allowStageBuilds = value;
                OnPropertyChanged();
            }
        }
    }
}
