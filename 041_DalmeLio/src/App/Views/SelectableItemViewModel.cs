/*
 * Selectable list entry with a fixed name and display name, plus enabled and selected flags that
 * raise change notifications.
 */
using GalaSoft.MvvmLight;

namespace App.Views
{
    public sealed class SelectableItemViewModel : ViewModelBase
    {
        public SelectableItemViewModel(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
            // Items start enabled, and IsSelected keeps its default of false.
            IsEnabled = true;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Assigning the current value returns early, so bindings see no redundant change
                // events.
                if (value == _isEnabled) return;
                _isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        bool _isSelected;
        bool _isEnabled;
    }
}
