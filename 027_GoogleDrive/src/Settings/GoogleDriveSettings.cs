/*
 * Settings that hold whether chunked transfers are on. The flag is unset until its first read,
 * which stores true, and every write raises a change notification.
 */
using DalmeLio.Core.Models;

namespace GoogleDrive.Settings
{
	public class GoogleDriveSettings : SettingsBase
	{
		private bool? _chunkedTransfersEnabled;


		public bool ChunkedTransfersEnabled
		{
			get
			{
				if (_chunkedTransfersEnabled == null)
				{
					_chunkedTransfersEnabled = true;
					return _chunkedTransfersEnabled.Value; // Default value
				}
				return _chunkedTransfersEnabled.Value;
			}
			set
			{
				_chunkedTransfersEnabled = value;
				OnPropertyChanged();
			}
		}
	}
}
