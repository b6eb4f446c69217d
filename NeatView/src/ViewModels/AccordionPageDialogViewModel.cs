using System;
using System.Windows;

namespace NeatView.ViewModels
{
    /// <summary>
    /// A panel of an accordion (a page of grouped settings): a header with title, icon and
    /// tooltip that expands to show the panel's view. Validation: RefreshErrors recomputes the
    /// panel's errors and returns whether there are none; IsValid reads the current state.
    /// </summary>
    public class AccordionPageDialogViewModel : DialogViewModel
    {
        private bool _isExpanded;
        private string _tooltip;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        public string Tooltip
        {
            get => _tooltip;
            set
            {
                _tooltip = value;
                RaisePropertyChanged(nameof(Tooltip));
            }
        }

        public virtual bool IsValid => true;

        public virtual bool RefreshErrors()
        {
            RaisePropertyChanged(nameof(IsValid));
            return IsValid;
        }
    }

    /// <summary>An accordion panel whose view is T.</summary>
    public class AccordionPageDialogViewModel<T> : AccordionPageDialogViewModel where T : FrameworkElement
    {
        public override Type DialogControl => typeof(T);

        public T Dialog => Control as T;
    }
}
