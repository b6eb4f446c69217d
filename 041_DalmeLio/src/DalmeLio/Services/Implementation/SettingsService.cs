/*
 * Loads, caches and persists one settings object per SettingsBase subtype. The first request for a
 * type reads it from the "settings" collection or creates and stores defaults. Later requests get
 * the same cached object. Each cached object is subscribed so that any property change writes it
 * back to the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DalmeLio.Services.Entities;
using DalmeLio.Core.Models;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services.Storage;

namespace DalmeLio.Services.Implementation
{
    public class SettingsService : ISettingsService
    {
        private const string SettingsCollectionName = "settings";

        private IDatabaseCollection<SettingsBase> _settingsTable;
        private readonly IList<SettingsBase> _settingsList;

        public SettingsService()
        {
            _settingsList = new List<SettingsBase>();
            _settingsTable = DatabaseProvider.Service.GetDatabase(Constants.DbName).GetCollection<SettingsBase>(SettingsCollectionName);
        }

        #region ISettingsService
        public T GetSettings<T>() where T : SettingsBase
        {
            // Matches the exact runtime type, so a subclass is never returned for its base.
            var item = _settingsList.FirstOrDefault(a => a.GetType() == typeof(T));

            if (item != null)
                return item as T;

            var settings = GetSettingsFromDb<T>();
            if (settings == null)
            {
                // When nothing is stored yet, a default instance is created and stored at once.
                settings = (T)Activator.CreateInstance(typeof(T));

                _settingsTable.Upsert(settings);
            }

            _settingsList.Add(settings);
            // From here on, every PropertyChanged raised by the object updates its database
            // record.
            settings.PropertyChanged += SettingsOnPropertyChanged;

            return settings;
        }
        #endregion

        private T GetSettingsFromDb<T>() where T : SettingsBase
        {
            var type = typeof(T);
            // Looks up the record whose ID is the type's simple name, such as "SettingsCommon".
            return _settingsTable.FindById(type.Name) as T;
        }

        #region Event methods
        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            _settingsTable.Update((SettingsBase)sender);
        }
        #endregion
    }
}
