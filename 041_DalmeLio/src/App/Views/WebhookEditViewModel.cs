/*
 * An editor view model for a single webhook entry. Its properties read and write the WebhookEntry
 * model directly. Every change notification saves the shared webhook settings first and then
 * notifies bindings. Changing the URL also recomputes IsValid.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Settings;
using GalaSoft.MvvmLight;

namespace App.Views
{
    public class WebhookEditViewModel : ViewModelBase
    {
        private readonly SettingsWebhooks _settings;
        private readonly WebhookEntry _model;

        public WebhookEditViewModel(SettingsWebhooks settings, WebhookEntry item)
        {
            _settings = settings;
            _model = item;
        }

        public WebhookEntry Model => _model;

        public string Url
        {
            get => Model.Url;
            set
            {
                if (value == Model.Url)
                    return;

                Model.Url = value;
                RaisePropertyChanged();
                // Setting IsValid raises a second notification when the validity flips, so one URL
                // edit can save the settings twice.
                IsValid = CheckUrl(value);
            }
        }

        public string Method
        {
            get => Model.Method;
            set
            {
                if (value == Model.Method)
                    return;

                Model.Method = value;
                RaisePropertyChanged();
            }
        }

        public List<string> Notifications
        {
            get => Model.Notifications;
            set
            {
                // Lists are compared by reference, so changes made inside the same list instance
                // raise no notification and trigger no save.
                if (Equals(value, Model.Notifications))
                    return;

                Model.Notifications = value;
                RaisePropertyChanged(nameof(Notifications));
            }
        }

        public bool IsValid
        {
            get => Model.IsValid;
            set
            {
                if (value == Model.IsValid)
                    return;

                Model.IsValid = value;
                RaisePropertyChanged();
            }
        }

        static bool CheckUrl(string url)
        {
            // An empty or null URL counts as valid. Anything else must parse as an absolute URI.
            if (string.IsNullOrEmpty(url))
                return true;

            return Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        public override void RaisePropertyChanged(string propertyName = null)
        {
            // Saving happens before listeners are notified, so each property change is persisted
            // even when nothing is bound.
            _settings.Save();
            base.RaisePropertyChanged(propertyName);
        }
    }
}
