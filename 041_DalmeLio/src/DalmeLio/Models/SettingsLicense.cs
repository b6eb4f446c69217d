/*
 * Stores license data (content, key, public key, last server validation) as change-notifying
 * settings, plus the IsFree flag derived from it. IsFree defaults to true until a non-empty
 * license is assigned.
 */
using System;
using DalmeLio.Models.Notifications;
using NeatView.Misc;
using DalmeLio.Core.Models;

namespace DalmeLio.Models
{
    public class SettingsLicense : SettingsBase
    {
        private string _licenseContent;
        private string _publicKey;
        private string _licenseKey;
        private DateTime? _lastValidatedOnServer;
        private bool? _isFree;

        #region Properties
        public string LicenseContent
        {
            get => _licenseContent;
            set
            {
                _licenseContent = value;
                // Any non-empty content forces IsFree to false before this property's own
                // notification fires. Clearing the content does not set IsFree back to true.
                if(!string.IsNullOrEmpty(value))
                    IsFree = false;
                OnPropertyChanged();
            }
        }

        public string LicenseKey
        {
            get => _licenseKey;
            set
            {
                _licenseKey = value;
                OnPropertyChanged();
            }
        }

        public string PublicKey
        {
            get => _publicKey;
            set
            {
                _publicKey = value;
                OnPropertyChanged();
            }
        }
        
        public DateTime? LastValidatedOnServer
        {
            get => _lastValidatedOnServer;
            set
            {
                _lastValidatedOnServer = value;
                OnPropertyChanged();
            }
        }

        public bool IsFree
        {
            // An unset flag reads as free and caches true.
            get => _isFree ?? (_isFree = true).Value;
            set
            {
                // Compares the bool with the nullable field. While the field is null the
                // comparison is false, so the first assignment always notifies, even when the
                // value is true.
                if (value == _isFree)
                    return;
                
                _isFree = value;
                OnPropertyChanged();
            }
        } 
        #endregion
    }
}
