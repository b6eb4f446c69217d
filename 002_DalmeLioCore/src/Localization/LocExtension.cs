/*
 * Markup extension that turns a localization key into a one-way binding on the shared localization
 * service's indexer, so the shown text follows the language changes that service announces.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using DalmeLio.Core.Localization;

namespace DalmeLio.Core.Localization
{
    /// <summary>
    /// Markup extension that resolves a localization key against the current
    /// <see cref="Loc.Current"/> context, updating automatically whenever the
    /// language changes.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LocExtension : MarkupExtension
    {
        private string _key;

        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            this.Key = key;
        }

        [ConstructorArgument("key")]
        public string Key
        {
            get => this._key;
            set => this._key = value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // An empty or missing key yields an empty string instead of a binding.
            if (string.IsNullOrEmpty(this.Key))
            {
                return string.Empty;
            }

            // The path "[key]" binds to the service's string indexer; Key "Save" becomes path
            // [Save], refreshed when the service raises a change for Item[].
            var binding = new Binding("[" + this.Key + "]")
            {
                Source = Loc.Current,
                Mode = BindingMode.OneWay,
            };
            return binding.ProvideValue(serviceProvider);
        }
    }
}
