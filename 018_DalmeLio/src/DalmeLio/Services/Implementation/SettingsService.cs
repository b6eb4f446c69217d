/*
 * Hands out one shared instance per settings type. On the first request the instance is loaded
 * from the settings collection, or a default is created and stored. The whole object is written
 * back to the collection whenever it raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services.Storage;

namespace DalmeLio.Services.Implementation;

public class SettingsService : ISettingsService
{
    const string SettingsCollectionName = "settings";
    private IDatabaseCollection<SettingsBase> _settingsTable;
    private readonly IList<SettingsBase> _settingsList;

    public SettingsService()
    {
        _settingsList = new List<SettingsBase>();
        _settingsTable = DatabaseProvider.Service.GetDatabase().GetCollection<SettingsBase>(SettingsCollectionName);
    }

    public T GetSettings<T>() where T: SettingsBase
    {
        // Matches the exact runtime type, so a subclass instance never satisfies a request for its
        // base type.
        var settingsFromList = _settingsList.FirstOrDefault(a => a.GetType() == typeof(T));

        if (settingsFromList != null) {
            return (T)settingsFromList;
        }

        var settings = GetSettingsFromDb<T>();

        if (settings == null) {
            // A type missing from the database is created with its parameterless constructor and
            // stored at once.
            settings = (T)Activator.CreateInstance(typeof(T));
            _settingsTable.Upsert(settings);
        }

        _settingsList.Add(settings);
        settings.PropertyChanged += SettingsOnPropertyChanged;

        return settings;
    }

    private T GetSettingsFromDb<T>() where T : SettingsBase
    {
        var type = typeof(T);
        // Records are looked up with the type's simple name as ID; a record of another type yields
        // null through the as cast.
        return _settingsTable.FindById(type.Name) as T;
    }

    private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Every property change saves the whole settings object immediately.
        _settingsTable.Update((SettingsBase)sender);
    }
}
