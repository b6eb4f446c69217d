/*
 * Settings section keeping shortcut folders, at most one per pair of account id and full name when
 * added through AddFolderIfNotExist.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models.Notifications.Settings;
using MediatR;

namespace DalmeLio.Core.Models.Settings
{
    public class SettingsShortcuts : SettingsBase
    {
        private List<FileEntryBase> _folders;

        public SettingsShortcuts()
        {

        }

        public List<FileEntryBase> Folders
        {
            get => _folders ?? (_folders = new List<FileEntryBase>());
            set
            {
                _folders = value;
                OnPropertyChanged(nameof(Folders));
            }
        }

        public void AddFolderIfNotExist(FileEntryBase folder)
        {
            // Duplicates are judged by account id and full name, not by object identity. For
            // example, a second folder with account 2 and the same FullName is ignored, and no
            // notification fires.
            if (Folders.Any(st => st.AccountId == folder.AccountId && st.FullName == folder.FullName))
            {
                return;
            }
            Folders.Add(folder);
            OnPropertyChanged(nameof(Folders));
        }

        public FileEntryBase GetFolder(string foldersId, string accountId)
        {
            // Matches on the ID property and compares the account id as text, so account 7 matches
            // the string "7".
            return Folders.FirstOrDefault(st =>  st.ID.Equals(foldersId) && st.AccountId.ToString().Equals(accountId));
        }
    }
}
