/*
 * Holds one row of the About dialog: a fixed key that identifies the row, a display name looked up
 * by localization key on each read, and a value set once at construction.
 */
using DalmeLio.Core.Localization;
using GalaSoft.MvvmLight;
using System.ComponentModel;

namespace DalmeLio.ViewModels;

public class AboutInfoItemViewModel : ViewModelBase
{
    private readonly string _nameLocKey;
    private string _value;
    private readonly string _key;

    public AboutInfoItemViewModel(string key, string nameLocKey, string value)
    {
        _key = key;
        _nameLocKey = nameLocKey;
        Value = value;
        Loc.Current.PropertyChanged += OnLocPropertyChanged;
    }

    public string Key => _key;

    public string Name => Loc.Get(_nameLocKey);

    public string Value
    {
        get => _value;
        private set
        {
            _value = value;
            RaisePropertyChanged(() => Value);
        }
    }

    private void OnLocPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Item" || string.IsNullOrEmpty(e.PropertyName))
        {
            // Notifying Name makes bindings re-read it, which runs Loc.Get again in the current
            // language.
            RaisePropertyChanged(nameof(Name));
        }
    }
}
