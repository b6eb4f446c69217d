/*
 * Keeps the list of webhook entries. The list is created empty on first read. Because changing the
 * list's contents raises nothing, AddEntry and RemoveEntry send a notification named Webhooks
 * themselves.
 */
using DalmeLio.Core.Misc;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsWebhooks : SettingsBase
    {
        #region Private
        private List<WebhookEntry> _webhooks;
        #endregion

        public SettingsWebhooks()
        {
        }

        public List<WebhookEntry> Webhooks
        {
            get => _webhooks ?? (_webhooks = new List<WebhookEntry>());
            set
            {
                _webhooks = value;
                OnPropertyChanged();
            }
        }

        public void AddEntry(WebhookEntry model)
        {
            Webhooks.Add(model);
            OnPropertyChanged(nameof(Webhooks));
        }

        public void RemoveEntry(WebhookEntry model)
        {
            // List.Remove drops only the first entry equal to model and does nothing if there is
            // none. The notification fires either way.
            Webhooks.Remove(model);
            OnPropertyChanged(nameof(Webhooks));
        }
    }
}
