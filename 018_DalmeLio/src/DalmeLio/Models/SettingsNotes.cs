/*
 * Holds notes preferences whose defaults (CreationDate sorting, "Normal" font size, spell check
 * on) are written into the fields on first read; LastNoteId has no default and stays null.
 */
using DalmeLio.Core.Models;

namespace DalmeLio.Models
{
	public class SettingsNotes : SettingsBase
	{
		string _lastNoteId;
		string _fontSize;
		NotesSortBy? _sortNotesBy;
		bool? _spellCheckEnabled;
		public NotesSortBy SortNotesBy {
			get => (NotesSortBy)(_sortNotesBy ?? (_sortNotesBy = NotesSortBy.CreationDate));
			set { _sortNotesBy = value; OnPropertyChanged("SortNotesBy"); }
		}
		public string LastNoteId {
			get => _lastNoteId;
			set { _lastNoteId = value; OnPropertyChanged("LastNoteId"); }
		}
		public string FontSize {
			get => _fontSize ?? (_fontSize = "Normal");
			set { _fontSize = value; OnPropertyChanged("FontSize"); }
		}
		public bool SpellCheckEnabled {
			get => (bool)(_spellCheckEnabled ?? (_spellCheckEnabled = true));
			set {
				// Because this compares with the nullable field, an early assignment notifies even
				// when it matches the default, unless a read has already stored true.
				if (value == _spellCheckEnabled) return;
				_spellCheckEnabled = value;
				OnPropertyChanged(nameof(SpellCheckEnabled));
			}
		}
	}
}
