/*
 * Holds player settings whose nullable backing fields take a default on first read (volume 100,
 * shuffle and loop off); setters raise change notification even for unchanged values.
 */
using DalmeLio.Core.Models;
using System.Runtime.CompilerServices;

namespace MusicPlayer.Models
{
	public class SettingsMusicPlayer : SettingsBase
	{
		private double? _volume;
		private bool? _isShuffle;
		private bool? _isLoop;

		public SettingsMusicPlayer()
		{
		}

		public double Volume
		{
			get => _volume ?? (_volume = 100).Value;
			set
			{
				_volume = value;
				OnPropertyChanged();
			}
		}

		public bool IsShuffle
		{
			get => _isShuffle ?? (_isShuffle = false).Value;
			set
			{
				_isShuffle = value;
				OnPropertyChanged();
			}
		}

		public bool IsLoop
		{
			get => _isLoop ?? (_isLoop = false).Value;
			set
			{
				_isLoop = value;
				OnPropertyChanged();
			}
		}
	}
}
