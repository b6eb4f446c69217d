/*
 * Stores a temporary folder id as a setting and notifies listeners whenever it is assigned.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace GoogleDriveApps.Models
{
	public class AppSettings : SettingsBase
	{
		public AppSettings()
		{
		}

		public string TempFolderId
		{
			get
			{
				return _tempFolderId;
			}
			set
			{
				_tempFolderId = value;
				// Raised on every assignment, even when the value is unchanged.
				OnPropertyChanged( "TempFolderId" );
			}
		}

		private string _tempFolderId;
	}
}
