/*
 * Holds one debug setting, AllowStageBuilds, which is false by default and stored into its field
 * on first read.
 */
using DalmeLio.Core.Models;

namespace DalmeLio.Models
{
	public class SettingsDebug : SettingsBase
	{
		bool? _allowStageBuilds;
		public bool AllowStageBuilds {
			get => (bool)(_allowStageBuilds ?? (_allowStageBuilds = false));
			set { _allowStageBuilds = value; OnPropertyChanged("AllowStageBuilds"); }
		}
	}
}
