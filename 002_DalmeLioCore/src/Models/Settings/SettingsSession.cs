/*
 * Settings section remembering the open folders and the global id of the active one. The folder
 * list is created empty on first read. Editing it in place raises no notification, so assign a
 * list to announce changes.
 */
using System.Collections.Generic;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Notifications.Settings;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsSession : SettingsBase
    {
        private List<FileEntryBase> _openFolders;
        private string _activeFolderGlobalId;

        public SettingsSession()
        {
        }

        public List<FileEntryBase> OpenFolders
        {
            get => _openFolders ?? (_openFolders = new List<FileEntryBase>());
            set
            {
                _openFolders = value;
                OnPropertyChanged(nameof(OpenFolders));
            }
        }

        /// <summary>
        /// Nothing here ties this id to an entry in OpenFolders.
        /// </summary>
        public string ActiveFolderGlobalId
        {
            get => _activeFolderGlobalId;
            set
            {
                _activeFolderGlobalId = value;
                OnPropertyChanged(nameof(ActiveFolderGlobalId));
            }
        }
    }
}
