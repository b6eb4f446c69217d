/*
 * Settings section for a Telegram link. It holds an API key tagged SensitiveData, the user's id,
 * user name and first name, and a list of strings named Notifications. The four string setters
 * notify on every assignment. Notifications skips notification when given the same list reference.
 * No getter supplies a default, so every value, including the list, stays null until set.
 */
using System.Collections.Generic;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using DalmeLio.Core.Security;
using MediatR;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsTelegram : SettingsBase
    {
        private string _apiKey;
        private string _userId;
        private string _userName;
        private string _firstName;
        private List<string> _notifications;

        public SettingsTelegram()
        {
        }

        [SensitiveData]
        public string ApiKey
        {
            get => _apiKey;
            set
            {
                _apiKey = value;
                OnPropertyChanged(nameof(ApiKey));
            }
        }

        public string UserId
        {
            get => _userId;
            set
            {
                _userId = value;
                OnPropertyChanged(nameof(UserId));
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public List<string> Notifications
        {
            get => _notifications;
            set
        {
            // List does not override Equals, so this compares references. Assigning a different
            // list with the same items still notifies.
            if (Equals(value, _notifications)) return;
            _notifications = value;
            OnPropertyChanged(nameof(Notifications));
        }
        }
    }
}
