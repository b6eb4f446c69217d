/*
 * Base for settings objects. Each object gets an Id equal to its runtime class name and a
 * PropertyChanged event that subclasses raise through OnPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalmeLio.Core.Models
{
    public class SettingsBase : INotifyPropertyChanged
    {
        #region Private
        private string _id = null;
        private PropertyChangedEventHandler _propertyChanged;
        #endregion

        protected SettingsBase()
        {
            // GetType returns the derived type, so a SettingsTransfers instance gets the Id
            // "SettingsTransfers".
            Id = GetType().Name;
        }

        public string Id { get => _id; set => _id = value; }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add => _propertyChanged += value;
            remove => _propertyChanged -= value;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Save()
        {
            // CallerMemberName fills in "Save" as the property name. The method only raises the
            // event and stores nothing itself.
            OnPropertyChanged();
        }
    }
}
