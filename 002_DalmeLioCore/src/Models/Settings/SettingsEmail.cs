/*
 * Settings section for outgoing mail: provider, host, SSL, port, credentials and sender identity.
 * Each setter returns early when the value is unchanged; otherwise it stores the value and raises
 * change notification for that property alone. Four getters fill in defaults on first read and
 * write them to their fields: provider "UserProvided", SSL on, port 25, and the sender display
 * name. The other strings stay null until set.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;
using System.Diagnostics.CodeAnalysis;
using DalmeLio.Core.Security;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsEmail : SettingsBase
    {
        private string _provider;
        private string _host;
        private bool? _enableSsl;
        private int? _port;
        private string _username;
        private string _password;
        private string _senderEmail;
        private string _senderDisplayName;

        public SettingsEmail()
        {
        }

        public string Provider
        {
            get => _provider ?? (_provider = "UserProvided");
            set
        {
            if (value == _provider) return;
            _provider = value;
            OnPropertyChanged(nameof(Provider));
        }
        }

        public string Host
        {
            get => _host;
            set
            {
                if (value == _host) return;
                _host = value;
                OnPropertyChanged(nameof(Host));
            }
        }

        public bool EnableSsl
        {
            get => _enableSsl ?? (_enableSsl = true).Value;
            set
            {
                // This compares a bool with the nullable field. While the field is still null,
                // assigning true counts as a change and notifies, even though the getter would
                // already have returned true.
                if (value == _enableSsl) return;
                _enableSsl = value;
                OnPropertyChanged(nameof(EnableSsl));
            }
        }

        public int Port
        {
            get => _port ?? (_port = 25).Value;
            set
            {
                // Same nullable comparison as EnableSsl: a first assignment of 25 notifies if the
                // getter has not yet stored the default.
                if (value == _port) return;
                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                if (value == _username) return;
                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        /// <summary>
        /// Tagged SensitiveData, though this class keeps the value as a plain string.
        /// </summary>
        [SensitiveData]
        public string Password
        {
            get => _password;
            set
            {
                if (value == _password) return;
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string SenderEmail
        {
            get => _senderEmail;
            set
            {
                if (value == _senderEmail) return;
                _senderEmail = value;
                OnPropertyChanged(nameof(SenderEmail));
            }
        }

        public string SenderDisplayName
        {
            // The display name falls back to "DalmeLio" when it has never been set.
            get => _senderDisplayName ?? (_senderDisplayName = "DalmeLio");
            set
            {
                if (value == _senderDisplayName) return;
                _senderDisplayName = value;
                OnPropertyChanged(nameof(SenderDisplayName));
            }
        }
    }
}
