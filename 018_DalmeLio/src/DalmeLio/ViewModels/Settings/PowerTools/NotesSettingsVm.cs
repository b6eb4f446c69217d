/*
 * Settings page for notes. Sort order, font size and spell checking are plain pass-through
 * properties over SettingsNotes. Each one writes the value to the settings object and then raises
 * its change so the view refreshes.
 */
using System.Linq.Expressions;
using DalmeLio.ViewModels.Settings.Dialogs;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Models;
using NeatView.Controls;
using Views;

namespace DalmeLio.ViewModels.Settings.PowerTools;

public class NotesSettingsVm : DalmeLio.Dialogs.ViewModels.SettingsPageDialogViewModel<NotesSettingsView, SettingsNotes>
{
    public override object Icon => FlatIcon.Get("book-bookmark");

    public override string Title =>
        Loc.Get("Settings_Notes_Title");

    public NotesSortBy SortNotesBy
    {
        get => Settings.SortNotesBy;
        set
        {
            Settings.SortNotesBy = value;
            RaisePropertyChanged(() => SortNotesBy);
        }
    }

    /// <summary>
    /// Stored exactly as the string the view supplies, with no parsing or range check here.
    /// </summary>
    public string FontSize
    {
        get => Settings.FontSize;
        set
        {
            Settings.FontSize = value;
            RaisePropertyChanged(() => FontSize);
        }
    }

    public bool SpellCheckEnabled
    {
        get => Settings.SpellCheckEnabled;
        set
        {
            Settings.SpellCheckEnabled = value;
            RaisePropertyChanged(() => SpellCheckEnabled);
        }
    }
}
