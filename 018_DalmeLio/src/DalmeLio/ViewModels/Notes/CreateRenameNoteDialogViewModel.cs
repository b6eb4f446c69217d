/*
 * Backs the create and rename note dialog. It keeps its own copy of the name and category choice,
 * so nothing is written to a note here, and it exposes ResultName and ResultCategory for reading
 * after the dialog closes. Each setter stores the value, marks the field as edited, reruns
 * ValidateModel and asks WPF to requery commands. CanConfirm repeats the same checks against the
 * owner's current Items, so the confirm button follows them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using NeatView.Misc;
using NeatView.ViewModels;
using Views;

namespace DalmeLio.ViewModels.Notes
{
    /// <summary>
    /// VM dialogu pro create a rename. Drzi pracovni state (Name, SelectedCategory, NewCategoryName
    /// + odvozene vysledky) oddelene od modelu <see cref="NoteViewModel"/>, takze Cancel nemusi
    /// undo-vat uz provedene zmeny.
    /// </summary>
    internal sealed class CreateRenameNoteDialogViewModel : DialogViewModel<CreateRenameNoteDialog>
    {
        private string _name;
        private string _selectedCategory;
        private string _newCategoryName;
        private readonly NoteViewModel _note;
        private readonly NotesPageViewModel _owner;
        /// <summary>
        /// Two fixed entries come first; when existing categories are passed, a third fixed entry
        /// and then those categories are appended.
        /// </summary>
        private readonly List<string> _categories;
        /// <summary>
        /// Fields the user has edited, plus Name from the start when renaming. ValidateModel
        /// reports errors only for fields in this set, so a fresh create dialog opens without error
        /// messages.
        /// </summary>
        private readonly HashSet<string> _modifiedPropertyNames = new HashSet<string>();

        /// <param name="owner">Container, ktery pozname duplicity (aktualni seznam _items).</param>
        /// <param name="note">Existing poznamka pro rename; <c>null</c> pro create.</param>
        /// <param name="categories">Existing jedinecne kategorie (bez sentinelu); <c>null</c> = jen No category + Create new category.</param>
        public CreateRenameNoteDialogViewModel(NotesPageViewModel owner, NoteViewModel note = null, IEnumerable<string> categories = null)
        {
            _owner = owner;
            _note = note;

            // The first entry is the default selection and ResultCategory turns it into an empty
            // string; the second makes the new-category box visible.
            _categories = new List<string>
            {
                StringTable.Lookup(-1905623505),
                StringTable.Lookup(-1905623099)
            };

            List<string> existing = categories != null ? categories.ToList() : null;
            // A null or empty categories argument gives a null or zero count, so nothing is
            // appended. With two existing categories the list ends up with five entries.
            if (existing?.Count > 0)
            {
                // The SelectedCategory setter refuses this entry, so it can appear in the list but
                // never become the selection.
                Categories.Add(StringTable.Lookup(-1905539270));
                Categories.AddRange(existing);
            }

            if (note != null)
            {
                _name = note.Name;
                // For example, a note in "Work" opened with categories {"Home"} starts on the
                // default entry rather than on a value missing from the list.
                string originalCategory = note.Category;
                // Kategorie bez shody v seznamu -> fallback na No category.
                _selectedCategory = string.IsNullOrEmpty(originalCategory) ? StringTable.Lookup(-1905623505)
                    : existing?.Contains(originalCategory) == true ? originalCategory
                    : StringTable.Lookup(-1905623505);

                // Pri preload se Name validuje hned.
                _modifiedPropertyNames.Add(nameof(Name));
                // Validating at once means a name already used by another note shows its error
                // immediately. The note being renamed is excluded by IsDuplicate, so its unchanged
                // name passes.
                ValidateModel();
            }
            else
            {
                // Create mode starts with an empty name and the default entry, with no errors
                // shown until the user types.
                _selectedCategory = StringTable.Lookup(-1905623505);
            }
        }

        public override string Title
        {
            get
            {
                return _note != null
                    ? Loc.Get(nameof(Names.LocNames.RenameNoteDialogTitle))
                    : Loc.Get(nameof(Names.LocNames.CreateNoteDialogTitle));
            }
        }

        public string SubmitButtonName
        {
            get
            {
                return _note != null
                    ? Loc.Get(nameof(Names.LocNames.Rename))
                    : Loc.Get(nameof(Names.LocNames.Create));
            }
        }

        public string NoCategoryLabel { get { return Loc.Get(nameof(Names.LocNames.NoCategory)); } }
        public string CreateNewCategoryLabel { get { return Loc.Get(nameof(Names.LocNames.CreateNewCategory)); } }

        /// <summary>
        /// A new command is built on each read. The setters' InvalidateRequerySuggested calls
        /// prompt WPF to re-run CanConfirm against the current state.
        /// </summary>
        public ICommand ConfirmCommand { get { return new DelegateCommand(Confirm, CanConfirm); } }
        public ICommand CancelCommand { get { return new DelegateCommand(Cancel); } }

        public List<string> Categories { get { return _categories; } }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
                _modifiedPropertyNames.Add(nameof(Name));
                ValidateModel();
                // Trigger CanExecute refresh explicitne.
                GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
            }
        }

        public string SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                // Zamitni sentinel -- nemuze byt cilova kategorie; drz current state.
                if (value == StringTable.Lookup(-1905539270))
                {
                    return;
                }

                _selectedCategory = value;
                RaisePropertyChanged(() => SelectedCategory);
                RaisePropertyChanged(() => IsNewCategoryVisible);
                // Po prepnuti z new-category zpet na existing/No category se textbox schova, jeho chyba se maze.
                ClearErrors(nameof(NewCategoryName));
                // This re-adds the NewCategoryName error when the new-category entry is selected
                // again and that field was already edited. For example, leaving a blank new name,
                // switching away and then switching back brings the error back.
                ValidateModel();
                GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
            }
        }

        public bool IsNewCategoryVisible
        {
            get { return SelectedCategory == StringTable.Lookup(-1905623099); }
        }

        public string NewCategoryName
        {
            get { return _newCategoryName; }
            set
            {
                _newCategoryName = value;
                RaisePropertyChanged(() => NewCategoryName);
                // NewCategoryName explicitne do mods set, jinak by se jeho validace nespustila.
                _modifiedPropertyNames.Add(nameof(NewCategoryName));
                ValidateModel();
                GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
            }
        }

        /// <summary>
        /// Returned as typed, with no trimming; CanConfirm only rejects null, empty or
        /// whitespace-only names.
        /// </summary>
        public string ResultName { get { return _name; } }

        public string ResultCategory
        {
            get
            {
                // The new-category entry yields the typed NewCategoryName, the default entry
                // yields an empty string, and any other selection is returned as the stored
                // category itself.
                if (SelectedCategory == StringTable.Lookup(-1905623099))
                {
                    return NewCategoryName;
                }
                if (SelectedCategory == StringTable.Lookup(-1905623505)) return string.Empty;
                return SelectedCategory;
            }
        }

        // Prazdny nebo whitespace-only Name, duplicita a prazdna nova kategorie nejdou potvrdit.
        private bool CanConfirm()
        {
            // These checks ignore _modifiedPropertyNames, so an untouched empty name in a new
            // dialog disables confirm even though no error is shown.
            if (string.IsNullOrWhiteSpace(_name))
            {
                return false;
            }
            // The owner's whole Items list is scanned on every check, so duplicates are judged
            // against the list as it is now.
            if (_owner.Items.Any(IsDuplicate))
            {
                return false;
            }
            if (IsNewCategoryVisible && string.IsNullOrWhiteSpace(_newCategoryName))
            {
                return false;
            }
            return true;
        }

        protected override Task OnLoaded()
        {
            // Focus + select-all na Name textbox.
            GuiUtils.Invoke(() =>
            {
                Dialog.NameBox.Focus();
                Dialog.NameBox.SelectAll();
            }, true);
            return base.OnLoaded();
        }

        private void ValidateModel()
        {
            if (_modifiedPropertyNames.Contains(nameof(Name)))
            {
                if (string.IsNullOrWhiteSpace(_name))
                {
                    AddError(nameof(Name), Loc.Get(nameof(Names.LocNames.ErrorEmptyName)));
                }
                else if (_owner.Items.Any(IsDuplicate))
                {
                    AddError(nameof(Name), Loc.Get(nameof(Names.LocNames.ErrorNameAlreadyExists)));
                }
                else
                {
                    ClearErrors(nameof(Name));
                }
            }
            // NewCategoryName is checked only while its box is visible; when the box is hidden,
            // the SelectedCategory setter has already cleared its error.
            if (_modifiedPropertyNames.Contains(nameof(NewCategoryName)) && IsNewCategoryVisible)
            {
                if (string.IsNullOrWhiteSpace(_newCategoryName))
                {
                    AddError(nameof(NewCategoryName), Loc.Get(nameof(Names.LocNames.ErrorEmptyCategory)));
                }
                else
                {
                    ClearErrors(nameof(NewCategoryName));
                }
            }
        }

        private void Confirm()
        {
            CloseDialog(true);
        }

        private void Cancel()
        {
            CloseDialog(false);
        }

        private bool IsDuplicate(NoteViewModel other)
        {
            // In create mode _note is null, so every existing note is compared by name through
            // CommonHelper.EqualsCaseInsensitive. In rename mode the edited note itself is skipped
            // by reference.
            return !ReferenceEquals(other, _note) && CommonHelper.EqualsCaseInsensitive(other.Name, _name);
        }
    }
}
