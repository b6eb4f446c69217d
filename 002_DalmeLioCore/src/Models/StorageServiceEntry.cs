/*
 * Describes one storage provider option for display: its Type, images, signup link and text, note,
 * enabled flag and manual Order. It also exposes SortOrder, which is ranked only from the provider
 * type string and ignores Order.
 */
using System;

namespace DalmeLio.Core.Models
{
    public class StorageServiceEntry
    {
        #region Private
        private Type _type;
        private string _smallImage;
        private string _image;
        /// <summary>
        /// Because of this initial FTP value, a new entry sorts at 2 until ProviderType is changed.
        /// </summary>
        private string _providerType = ProviderTypes.Ftp;
        private string _providerTypeDisplay = string.Empty;
        private string _newAccountRegistrationUrl;
        private string _signupText;
        private string _note;
        private bool _isEnabled;
        private int _order;
        private string _groupTierBadge;
        #endregion

        public StorageServiceEntry(Type type)
        {
            Type = type;
        }

        public string ProviderType { get => _providerType; set => _providerType = value; }
        public string ProviderTypeDisplay { get => _providerTypeDisplay; set => _providerTypeDisplay = value; }
        public Type Type { get => _type; set => _type = value; }
        public string Image { get => _image; set => _image = value; }
        public string SmallImage { get => _smallImage; set => _smallImage = value; }
        public string NewAccountRegistrationUrl { get => _newAccountRegistrationUrl; set => _newAccountRegistrationUrl = value; }
        public string SignupText { get => _signupText; set => _signupText = value; }
        public string Note { get => _note; set => _note = value; }
        public bool IsEnabled { get => _isEnabled; set => _isEnabled = value; }
        public int Order { get => _order; set => _order = value; }
        /// <summary>
        /// Ranks by ProviderType: the empty string and Fairdrive get 0, WebDev 1 and Ftp 2. Any
        /// other value, including null, falls to default and gets 99.
        /// </summary>
        public int SortOrder
        {
            get
            {
                switch (ProviderType)
                {
                    case "":
                    case ProviderTypes.Fairdrive:
                        {
                            return 0;
                        }
                    case ProviderTypes.WebDev:
                        {
                            return 1;
                        }
                    case ProviderTypes.Ftp:
                        {
                            return 2;
                        }
                    default:
                        {
                            return 99;
                        }
                }
            }
        }
        public string GroupTierBadge { get => _groupTierBadge; set => _groupTierBadge = value; }
    }
}
