/*
 * Represents one selectable drawing thickness. Its level, value and dot diameter are fixed at
 * construction, and its select command passes the option to a callback supplied by the owner. The
 * option never sets IsSelected itself; outside code sets it.
 */
using System;
using System.Windows.Input;
using DalmeLio.Dialogs;
using GalaSoft.MvvmLight;
using NeatView.Misc;

namespace DalmeLio.Dialogs.ViewModels
{
    public class ThicknessOptionViewModel : ViewModelBase
    {
        private readonly Action<ThicknessOptionViewModel> _onSelected;
        private readonly DrawingThicknessLevel _level;
        private readonly double _value;
        private readonly double _dotDiameter;
        private bool _isSelected;

        public ThicknessOptionViewModel(DrawingThicknessLevel level, double value, double dotDiameter, Action<ThicknessOptionViewModel> onSelected)
        {
            _level = level;
            _value = value;
            _dotDiameter = dotDiameter;
            _onSelected = onSelected;
            SelectCommand = new DelegateCommand(SelectThis);
        }

        public DrawingThicknessLevel Level => _level;
        public double Value => _value;
        public double DotDiameter => _dotDiameter;

        public ICommand SelectCommand { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Notification fires only on an actual change, so setting the same value again
                // raises nothing.
                if (_isSelected == value)
                    return;

                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        private void SelectThis()
        {
            _onSelected(this);
        }
    }
}
