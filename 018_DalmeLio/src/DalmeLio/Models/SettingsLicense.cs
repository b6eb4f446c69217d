/*
 * Stores license and trial data; the date fields stay null until set. LicenseContent and IsFree
 * are linked: IsFree starts as true, and storing non-empty content sets it to false.
 */
using System;
using DalmeLio.Core.Models;

namespace DalmeLio.Models
{
	public class SettingsLicense : SettingsBase
	{
		string _licenseContent;
		string _publicKey;
		string _licenseKey;
		DateTime? _lastValidatedOnServer;
		bool? _isFree;
		DateTime? _trialExtendedAt;
		DateTime? _trialUsedAt;
		bool? _trialAutoStartPending;
		public string LicenseContent {
			get => _licenseContent;
			set {
				_licenseContent = value;
				// Only non-empty content clears IsFree; setting null or an empty string leaves
				// IsFree as it was rather than restoring true.
				if (!string.IsNullOrEmpty(value))
					IsFree = false;
				OnPropertyChanged("LicenseContent");
			}
		}
		public string LicenseKey {
			get => _licenseKey;
			set { _licenseKey = value; OnPropertyChanged("LicenseKey"); }
		}
		public string PublicKey {
			get => _publicKey;
			set { _publicKey = value; OnPropertyChanged("PublicKey"); }
		}
		public DateTime? LastValidatedOnServer {
			get => _lastValidatedOnServer;
			set { _lastValidatedOnServer = value; OnPropertyChanged("LastValidatedOnServer"); }
		}
		public DateTime? TrialExtendedAt {
			get => _trialExtendedAt;
			set { _trialExtendedAt = value; OnPropertyChanged("TrialExtendedAt"); }
		}
		public DateTime? TrialUsedAt {
			get => _trialUsedAt;
			set { _trialUsedAt = value; OnPropertyChanged("TrialUsedAt"); }
		}
		public bool TrialAutoStartPending {
			// Unlike IsFree, the false default is never stored, so the field stays null until
			// assigned; the first assignment of false therefore still notifies.
			get => (bool)(_trialAutoStartPending ?? false);
			set {
				if (value == _trialAutoStartPending) return;
				_trialAutoStartPending = value;
				OnPropertyChanged(nameof(TrialAutoStartPending));
			}
		}
		public bool IsFree {
			get => (bool)(_isFree ?? (_isFree = true));
			set {
				// Compares a bool with the bool? field, so if no read has stored the default yet,
				// the first assignment always stores and notifies, even when it is true.
				if (value == _isFree) return;
				_isFree = value;
				OnPropertyChanged(nameof(IsFree));
			}
		}
	}
}
