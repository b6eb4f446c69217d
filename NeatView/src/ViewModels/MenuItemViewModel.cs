using GalaSoft.MvvmLight;

namespace NeatView.ViewModels
{
    /// <summary>A selectable entry of a check list: the text shown and the name it stands for.</summary>
    public class MenuItemViewModel : ViewModelBase
    {
        private bool _isSelected;

        public MenuItemViewModel(string header, string name)
        {
            Header = header;
            this.name = name;
        }

        public string Header { get; }

        /// <summary>The value the entry stands for.</summary>
        public string name { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}
