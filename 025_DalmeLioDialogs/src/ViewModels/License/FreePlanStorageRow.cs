using DalmeLio.Core.Base;
using DalmeLio.Models.License;
using GalaSoft.MvvmLight;
using System;
using System.Windows.Media;

namespace DalmeLio.Dialogs.ViewModels.License
{
    /// <summary>
    /// One live desktop login row in the free-plan picker: its label/logo are fixed, its
    /// checked state is the user's choice to keep the login (<see cref="IsChecked"/>).
    /// <see cref="CanToggle"/> locks the switch once 3 rows are checked. Titles/logos are
    /// copied up front.
    /// </summary>
    public class FreePlanStorageRow : ViewModelBase
    {
        private readonly Action changed;
        private bool isChecked, canToggle = true;
        private readonly int ID;
        private readonly string title;
        private readonly System.Windows.Media.ImageSource icon;

        public FreePlanStorageRow(AccountBase account, bool isChecked, Action changed = null)
        {
            this.ID = account.ID;
            this.title = account.Title;
            // The logo is loaded once here; a null icon means it could not be loaded.
            this.icon = FreePlanPickerDialogViewModel.LoadLogo(account.SmallLogoResourcePath);
            this.isChecked = isChecked;
            this.changed = changed;
        }

        public int Id => ID;
        public string Title => title;
        public System.Windows.Media.ImageSource Icon => icon;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                // Returning early on an unchanged value keeps the callback from firing, so
                // RefreshCanToggle runs only on real changes.
                if (value == isChecked) return;
                isChecked = value;
                RaisePropertyChanged(() => IsChecked);
                // The callback runs after the new state is stored, so it counts this row with its
                // new value.
                changed?.Invoke();
            }
        }

        public bool CanToggle
        {
            get => canToggle;
            set
            {
                if (value == canToggle) return;
                canToggle = value;
                RaisePropertyChanged(() => CanToggle);
            }
        }
    }
}
