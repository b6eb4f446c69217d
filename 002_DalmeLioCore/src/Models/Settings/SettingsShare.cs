/*
 * Settings section for sharing: an optional quick-share storage id, auto-shortening (off by
 * default), a confirmation dialog (on by default) and a list of recent recipients. The bool
 * defaults and the list are written to their fields on first read. Every setter notifies without
 * an equality check.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DalmeLio.Core.Base;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsShare : SettingsBase
    {
        private int? _quickShareStorageId;
        private bool? _autoShorten;
        private bool? _showConfirmationDialog;
        private List<string> _recentRecipients;

        public SettingsShare()
        {
        }

        /// <summary>
        /// Stays nullable, so null means no storage chosen rather than falling back to a default.
        /// </summary>
        public int? QuickShareStorageId
        {
            get => _quickShareStorageId;
            set
            {
                _quickShareStorageId = value;
                OnPropertyChanged(nameof(QuickShareStorageId));
            }
        }

        public bool AutoShorten
        {
            get => _autoShorten ?? (_autoShorten = false).Value;
            set
            {
                _autoShorten = value;
                OnPropertyChanged(nameof(AutoShorten));
            }
        }

        public bool ShowConfirmationDialog
        {
            get => _showConfirmationDialog ?? (_showConfirmationDialog = true).Value;
            set
            {
                _showConfirmationDialog = value;
                OnPropertyChanged(nameof(ShowConfirmationDialog));
            }
        }

        public List<string> RecentRecipients
        {
            // Adding to the returned list raises no notification; assign a list to announce a
            // change.
            get => _recentRecipients ?? (_recentRecipients = new List<string>());
            set
            {
                _recentRecipients = value;
                OnPropertyChanged(nameof(RecentRecipients));
            }
        }
    }
}
