using DalmeLio.Browser.Hotkeys;
using DalmeLio.Core.Localization;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace DalmeLio.ViewModels.Settings;

public class HotkeyGroupVm : ViewModelBase
{
    private readonly string _titleKey;

    public HotkeyGroupVm(string titleKey, IEnumerable<HotkeyItemVm> items)
    {
        _titleKey = titleKey;
        Items = new ObservableCollection<HotkeyItemVm>(items);
    }
    public string Title => Loc.Get(_titleKey);

    public ObservableCollection<HotkeyItemVm> Items { get; }

    public void Relocalize()
    {
        RaisePropertyChanged(() => Title);
        // Items also re-raise Name and Alternates, whose text comes from localization.
        foreach (var item in Items) item.RelocalizeItem();
    }
}

public class HotkeyItemVm : ViewModelBase
{
    private readonly HotkeyAction _action;
    private readonly HotkeysSettingsVm _page;
    private string _shortcut;

    private string _problem;

    private bool _isError;

    private bool _isEditing;
    public HotkeyItemVm(HotkeyAction action, HotkeysSettingsVm page)
    {
        _action = action;
        _page = page;
        // Starts from the first mapped gesture, or an empty string when the action has none.
        _shortcut = CurrentShortcut();
    }

    public string Id => _action.Id;

    public string Name => Loc.Get(_action.NameKey);
		
    /// Look of the cell: an empty cell shows nothing; a cell with a
    /// shortcut — or one being edited — gets a box around it.
    public bool ShowBox => !string.IsNullOrEmpty(_shortcut) || IsEditing;

    /// True while the key-capture box is open.
    public bool IsEditing
    {
	    get => _isEditing;
	    set
	    {
		    if (value == _isEditing) return;
		    _isEditing = value;
		    RaisePropertyChanged(() => IsEditing);
		    RaisePropertyChanged(() => ShowBox);
	    }
    }

    public bool IsConfigurable => _action.Configurable;

    public bool IsOverridden => HotkeyMap.IsOverridden(_action.Id);

    public System.Windows.Input.ICommand ResetCommand => new NeatView.Misc.DelegateCommand(Reset, CanReset);

    private void Reset()
    {
	    // After clearing the override the item rereads the map, which also discards any pending
	    // error.
	    HotkeyMap.ClearOverride(_action.Id);
	    RefreshFromMap();
	    _page.RefreshOverrideState();
    }

    /// Shortcut captured by the box. Empty clears the binding; a parsed gesture that
    /// has its modifier is applied at once; a bare key is shown with a problem but
    /// not stored; text that doesn't parse is ignored.
    public string Shortcut
    {
	    get => _shortcut;
	    set
	    {
		    if (value == _shortcut) return;

		    if (string.IsNullOrEmpty(value))
		    {
			    _shortcut = string.Empty;
			    SetProblem(null, false);
			    HotkeyMap.SetOverride(_action.Id, null);
		    }
		    else if (HotkeyGesture.TryParse(value, out var gesture))
		    {
			    if (gesture.RequiresModifier)
			    {
				    // A gesture lacking its modifier is kept on screen and flagged as an error,
				    // but returns before the map is updated, so the stored binding stays as it
				    // was.
				    _shortcut = value;
				    RaisePropertyChanged(() => Shortcut);
				    SetProblem(Loc.Get(StringTable.Lookup(-1905626754)), true);
				    return;
			    }

			    // Stores the normalized gesture text rather than the raw input, so the field shows
			    // the canonical form.
			    _shortcut = gesture.ToString();
			    SetProblem(null, false);
			    HotkeyMap.SetOverride(_action.Id, gesture);
		    }
		    else
		    {
			    // Unparseable text is dropped silently: no problem is set and no notifications are
			    // raised.
			    return;
		    }

		    RaisePropertyChanged(() => Shortcut);
		    RaisePropertyChanged(() => ShowBox);
		    RaisePropertyChanged(() => Alternates);
		    RaisePropertyChanged(() => HasAlternates);
		    RaisePropertyChanged(() => IsOverridden);
		    // Overriding or clearing one action can change conflicts on others, so the page
		    // re-checks all items.
		    _page.RefreshOverrideState();
	    }
    }

    /// Extra gestures beyond the primary shortcut shown in the field — empty when the
    /// action has just one.
    public string Alternates
    {
	    get
	    {
		    var gs = HotkeyMap.GetGestures(_action.Id);
		    // Everything after the first gesture, joined; e.g. three gestures give the second and
		    // third. Empty when there is one or none.
		    return gs.Count > 1 ? Loc.Get(StringTable.Lookup(-1905626843), string.Join(StringTable.Lookup(-1905527563), gs.Skip(1).Select(g => g.ToString()))) : string.Empty;
	    }
    }

    /// True when the action has more than one gesture.
    public bool HasAlternates => HotkeyMap.GetGestures(_action.Id).Count > 1;

    /// Why the current value is a problem — null when there is nothing to explain.
    public string Problem
    {
	    get => _problem;
	    private set
	    {
		    if (value == _problem) return;
		    _problem = value;
		    RaisePropertyChanged(() => Problem);
		    RaisePropertyChanged(() => HasProblem);
	    }
    }

    public bool HasProblem => !string.IsNullOrEmpty(_problem);

    /// True while the current value is invalid and isn't stored.
    public bool IsError
    {
	    get => _isError;
	    private set
	    {
		    if (value == _isError) return;
		    _isError = value;
		    RaisePropertyChanged(() => IsError);
	    }
    }

    /// Revalidate the gestures this action is bound to, reporting a conflict with
    /// another action or a reserved gesture.
    internal void ValidateShortcut()
    {
	    // An unstored invalid entry keeps its own message; conflict checks would otherwise replace
	    // it.
	    if (IsError) return;

	    var gestures = HotkeyMap.GetGestures(_action.Id);
	    // Only the first conflicting action is reported, even when several gestures clash.
	    var conflict = gestures.Select(FindConflict).FirstOrDefault(action => action != null);
	    if (conflict != null)
	    {
		    SetProblem(Loc.Get(StringTable.Lookup(-1905626431), Loc.Get(conflict.NameKey)), false);
		    return;
	    }

	    // Reserved-name check runs only when no action conflict exists; a null result also clears
	    // any earlier problem.
	    var reserved = gestures.Select(_page.LookupGestureName).FirstOrDefault(name => name != null);
	    SetProblem(reserved == null ? null : Loc.Get(StringTable.Lookup(-1905626399), reserved), false);
    }

    internal void RefreshFromMap()
    {
	    _shortcut = CurrentShortcut();
	    IsError = false;
	    Problem = null;
	    RaisePropertyChanged(() => Shortcut);
	    RaisePropertyChanged(() => ShowBox);
	    RaisePropertyChanged(() => Alternates);
	    RaisePropertyChanged(() => HasAlternates);
	    RaisePropertyChanged(() => IsOverridden);
    }

    internal void RelocalizeItem()
    {
	    RaisePropertyChanged(() => Name);
	    RaisePropertyChanged(() => Alternates);
    }

    private string CurrentShortcut()
    {
	    var first = HotkeyMap.GetGestures(_action.Id).FirstOrDefault();
	    return first?.ToString() ?? string.Empty;
    }

    private bool CanReset() => IsOverridden;

    private void SetProblem(string problem, bool isError)
    {
	    IsError = isError;
	    Problem = problem;
    }

    private HotkeyAction FindConflict(HotkeyGesture gesture) => HotkeyMap.FindConflict(_action.Id, gesture);
}
