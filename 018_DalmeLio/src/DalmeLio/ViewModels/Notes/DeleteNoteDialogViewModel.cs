using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using NeatView.Misc;
using NeatView.ViewModels;
using Views;

namespace DalmeLio.ViewModels.Notes
{
    /// <summary>
    /// Potvrzeni smazani poznamky. VM cte snapshot Name, Category a Updated z <see cref="NoteViewModel"/>,
    /// takze pozdejsi zmeny poznamky nemaji vliv na dialog.
    /// </summary>
    internal sealed class DeleteNoteDialogViewModel : DialogViewModel<DeleteNoteDialogView>
    {
        private readonly string _noteName;
        private readonly string _category;
        private readonly System.DateTime _updated;

        /// <summary>
        /// Values are copied now, so later edits to the note do not change what the dialog shows.
        /// </summary>
        public DeleteNoteDialogViewModel(NoteViewModel note)
        {
            _noteName = note.Name;
            _category = note.Category;
            _updated = note.Updated;
        }

        public override string Title
        {
            get { return Loc.Get(nameof(Names.LocNames.DeleteBookmarkDialogTitle)); }
        }

        /// <summary>
        /// Esc zavira dialog.
        /// </summary>
        protected override ICommand EscCommand
        {
            get { return CancelCommand; }
        }

        protected override bool IsFocused()
        {
            return Dialog.IsKeyboardFocusWithin;
        }

        public string NoteName
        {
            get { return _noteName; }
        }

        public string Category
        {
            get { return _category; }
        }

        public bool HasCategory
        {
            // Whitespace-only counts as no category, so the category line is hidden for it.
            get { return !string.IsNullOrWhiteSpace(Category); }
        }

        public System.DateTime Updated
        {
            get { return _updated; }
        }

        /// <summary>
        /// Preformatovany subtitle "Last edited &lt;date&gt;" z DialogLastEditedFormat + ToString("g").
        /// </summary>
        public string LastEditedText
        {
            // The "g" format follows the current culture, giving short date and short time.
            get { return Loc.Get(nameof(Names.LocNames.DialogLastEditedFormat), Updated.ToString("g")); }
        }

        public ICommand ConfirmCommand { get { return new DelegateCommand(Confirm); } }
        public ICommand CancelCommand { get { return new DelegateCommand(Cancel); } }

        protected override Task OnLoaded()
        {
            // Focus Delete tlacitku po nabehu, Enter pak potvrdi Delete.
            GuiUtils.Invoke(() => Dialog.ConfirmButton.Focus(), true);
            return base.OnLoaded();
        }

        private void Confirm()
        {
            CloseDialog(true);
        }

        private void Cancel()
        {
            CloseDialog(false);
        }
    }
}
