/*
 * Supplies the property rows shown for an SFTP account in the browser, read from the entry's
 * Account cast to the SFTP Account type.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Models;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using NeatView.Misc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SFTP.Models;

namespace SFTP
{
    public class FileEntryViewModel : StorageContentItemViewModel
    {
        public FileEntryViewModel(FileEntryBase model) : base(model)
        {
        }

        Account Acc => (Account)Account;

        public override IEnumerable<DisplayProperty> GetProperties()
        {
            var r = new List<DisplayProperty>();
            // Entries other than accounts get an empty list.
            if (Type == StorageEntryType.Account)
            {
                r.Add(new DisplayProperty(Loc.Get("Host"), Acc.Host));
                r.Add(new DisplayProperty(Loc.Get("Port"), Acc.Port));
                // Password shows as Password, Key as Key, and any other value, Both included, as
                // PasswordOrKey.
                r.Add(new DisplayProperty(Loc.Get("AuthMethod"), Acc.AuthType == AuthType.Password ? Loc.Get("Password") : (Acc.AuthType == AuthType.Key ? Loc.Get("Key") : Loc.Get("PasswordOrKey"))));
                if (Acc.AuthType == AuthType.Password || Acc.AuthType == AuthType.Both)
                {
                    // A null user name displays as "anonymous"; with Both, this row and the
                    // KeyUsername row below both appear with the same name.
                    r.Add(new DisplayProperty(Loc.Get("Username"), Acc.Username ?? "anonymous"));
                }
                if (Acc.AuthType == AuthType.Key || Acc.AuthType == AuthType.Both)
                {
                    r.Add(new DisplayProperty(Loc.Get("KeyUsername"), Acc.Username ?? "anonymous"));
                }
                // The path row is omitted only when HomePath is null; an empty string still shows.
                if (Acc.HomePath != null)
                {
                    r.Add(new DisplayProperty(Loc.Get("Path"), Acc.HomePath));
                }
            }

            return r;
        }
    }
}
