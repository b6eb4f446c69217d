/*
 * Lists every keyboard action as an id constant plus one HotkeyAction entry in All, each tagged
 * with one of four group keys and given zero or more default shortcut strings. The _byId index is
 * built from All so that Get can resolve an id in one lookup. Callers keep and compare the id
 * strings, while the settings UI reads the name and group keys from each entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalmeLio.Browser.Hotkeys
{
	/// <summary>
	/// Catalog of all known keyboard actions, grouped for the settings UI.
	/// </summary>
	public static class HotkeyActions
	{
		/// <summary>
		/// These four constants are the only values passed as groupKey in All. Each entry names one
		/// of them.
		/// </summary>
		public const string GroupNavigation = "Settings.Hotkeys.Group.Navigation";
		public const string GroupFiles = "Settings.Hotkeys.Group.Files";
		public const string GroupView = "Settings.Hotkeys.Group.View";
		public const string GroupWindow = "Settings.Hotkeys.Group.Window";

		// Navigation
		public const string Open = "Nav.Open";
		/// <summary>
		/// Back is registered with two defaults. "Alt+Left" splits on '+' into the modifier token
		/// Alt and the key token Left, which the alias table maps to Key.Left.
		/// </summary>
		public const string Back = "Nav.Back";
		public const string Forward = "Nav.Forward";
		/// <summary>
		/// "Alt+Up" parses to Alt plus Key.Up through the alias table.
		/// </summary>
		public const string Up = "Nav.Up";
		public const string Home = "Nav.Home";
		public const string Refresh = "Nav.Refresh";
		/// <summary>
		/// "Shift+Enter" becomes Shift plus Key.Return. Shift is not Ctrl, Alt or Win, so
		/// HotkeyGesture.Matches ignores this shortcut when the key comes from a text box or
		/// password box.
		/// </summary>
		public const string OpenInNewTab = "Nav.OpenInNewTab";
		public const string Search = "Nav.Search";
		public const string AdvancedSearch = "Nav.AdvancedSearch";
		public const string CommandPalette = "Nav.CommandPalette";
		/// <summary>
		/// Escape is registered with configurable set to false and a single "Escape" default.
		/// </summary>
		public const string Escape = "Nav.Escape";

		// Files
		public const string Rename = "File.Rename";
		/// <summary>
		/// Delete's default has no Ctrl, Alt or Win, so Matches skips it inside text fields and the
		/// key keeps deleting text there.
		/// </summary>
		public const string Delete = "File.Delete";
		public const string Copy = "File.Copy";
		public const string Cut = "File.Cut";
		public const string Paste = "File.Paste";
		/// <summary>
		/// "Ctrl+Shift+N" ORs Control and Shift together and takes N through the single-letter path
		/// as Key.N.
		/// </summary>
		public const string NewFolder = "File.NewFolder";
		public const string Details = "File.Details";
		/// <summary>
		/// OpenWith, Transfer, Share and Compress are registered with no default strings, so their
		/// Defaults lists are empty.
		/// </summary>
		public const string OpenWith = "File.OpenWith";
		public const string Transfer = "File.Transfer";
		public const string Share = "File.Share";
		public const string Compress = "File.Compress";
		/// <summary>
		/// SelectAll is registered as not configurable, with "Ctrl+A".
		/// </summary>
		public const string SelectAll = "File.SelectAll";

		// View
		public const string ToggleTree = "View.ToggleTree";
		public const string ToggleSplit = "View.ToggleSplit";
		/// <summary>
		/// "Ctrl+1" takes the single-digit path: '1' maps to Key.D1, and ToString writes it back as
		/// "Ctrl+1".
		/// </summary>
		public const string ViewIcons = "View.Icons";
		public const string ViewDetails = "View.Details";
		/// <summary>
		/// "Space" maps to Key.Space. With no Ctrl, Alt or Win, RequiresModifier is true for this
		/// default.
		/// </summary>
		public const string ViewPreview = "View.Preview";

		// Window
		public const string OpenSettings = "Window.Settings";
		/// <summary>
		/// "Oem2" is not an alias, so it parses through the enum-name fallback. ToString emits
		/// "Ctrl+/" for it, which differs from the default text.
		/// </summary>
		public const string LockApp = "Window.Lock";
		/// <summary>
		/// "Ctrl+Oem1" parses through the enum-name fallback and prints back as "Ctrl+Semicolon".
		/// </summary>
		public const string NewTab = "Window.NewTab";
		public const string CloseTab = "Window.CloseTab";
		/// <summary>
		/// The alias table maps "PageDown" to Key.Next, which prints back as "PageDown".
		/// </summary>
		public const string NextTab = "Window.NextTab";
		public const string PreviousTab = "Window.PreviousTab";

		/// <summary>
		/// All known actions.
		/// </summary>
		public static readonly IReadOnlyList<HotkeyAction> All = new List<HotkeyAction>
		{
			new HotkeyAction(Open, "Settings.Hotkeys.Nav.Open", GroupNavigation, true, "Enter"),
			new HotkeyAction(Back, "Settings.Hotkeys.Nav.Back", GroupNavigation, true, "Backspace", "Alt+Left"),
			new HotkeyAction(Forward, "Settings.Hotkeys.Nav.Forward", GroupNavigation, true, "Alt+Right"),
			new HotkeyAction(Up, "Settings.Hotkeys.Nav.Up", GroupNavigation, true, "Alt+Up"),
			new HotkeyAction(Home, "Settings.Hotkeys.Nav.Home", GroupNavigation, true, "Alt+Home"),
			new HotkeyAction(Refresh, "Settings.Hotkeys.Nav.Refresh", GroupNavigation, true, "F5"),
			new HotkeyAction(OpenInNewTab, "Settings.Hotkeys.Nav.OpenInNewTab", GroupNavigation, true, "Shift+Enter"),
			new HotkeyAction(Search, "Settings.Hotkeys.Nav.Search", GroupNavigation, true, "F3"),
			new HotkeyAction(AdvancedSearch, "Settings.Hotkeys.Nav.AdvancedSearch", GroupNavigation, true, "Ctrl+F"),
			new HotkeyAction(CommandPalette, "Settings.Hotkeys.Nav.CommandPalette", GroupNavigation, true, "Ctrl+P"),
			new HotkeyAction(Escape, "Settings.Hotkeys.Nav.Escape", GroupNavigation, false, "Escape"),

			new HotkeyAction(Rename, "Settings.Hotkeys.File.Rename", GroupFiles, true, "F2"),
			new HotkeyAction(Delete, "Settings.Hotkeys.File.Delete", GroupFiles, true, "Delete"),
			new HotkeyAction(Copy, "Settings.Hotkeys.File.Copy", GroupFiles, true, "Ctrl+C"),
			new HotkeyAction(Cut, "Settings.Hotkeys.File.Cut", GroupFiles, true, "Ctrl+X"),
			new HotkeyAction(Paste, "Settings.Hotkeys.File.Paste", GroupFiles, true, "Ctrl+V"),
			new HotkeyAction(NewFolder, "Settings.Hotkeys.File.NewFolder", GroupFiles, true, "Ctrl+Shift+N"),
			new HotkeyAction(Details, "Settings.Hotkeys.File.Details", GroupFiles, true, "Alt+Enter"),
			new HotkeyAction(OpenWith, "Settings.Hotkeys.File.OpenWith", GroupFiles, true),
			new HotkeyAction(Transfer, "Settings.Hotkeys.File.Transfer", GroupFiles, true),
			new HotkeyAction(Share, "Settings.Hotkeys.File.Share", GroupFiles, true),
			new HotkeyAction(Compress, "Settings.Hotkeys.File.Compress", GroupFiles, true),
			new HotkeyAction(SelectAll, "Settings.Hotkeys.File.SelectAll", GroupFiles, false, "Ctrl+A"),

			new HotkeyAction(ToggleTree, "Settings.Hotkeys.View.ToggleTree", GroupView, true, "Ctrl+B"),
			new HotkeyAction(ToggleSplit, "Settings.Hotkeys.View.ToggleSplit", GroupView, true, "Ctrl+Alt+D"),
			new HotkeyAction(ViewIcons, "Settings.Hotkeys.View.Icons", GroupView, true, "Ctrl+1"),
			new HotkeyAction(ViewDetails, "Settings.Hotkeys.View.Details", GroupView, true, "Ctrl+2"),
			new HotkeyAction(ViewPreview, "Settings.Hotkeys.View.Preview", GroupView, true, "Space"),

			new HotkeyAction(OpenSettings, "Settings.Hotkeys.Window.Settings", GroupWindow, true, "Ctrl+Oem102"),
			new HotkeyAction(LockApp, "Settings.Hotkeys.Window.Lock", GroupWindow, true, "Ctrl+Oem2"),
			new HotkeyAction(NewTab, "Settings.Hotkeys.Window.NewTab", GroupWindow, false, "Ctrl+Oem1"),
			new HotkeyAction(CloseTab, "Settings.Hotkeys.Window.CloseTab", GroupWindow, false, "Ctrl+W"),
			new HotkeyAction(NextTab, "Settings.Hotkeys.Window.NextTab", GroupWindow, false, "Ctrl+PageDown"),
			new HotkeyAction(PreviousTab, "Settings.Hotkeys.Window.PreviousTab", GroupWindow, false, "Ctrl+PageUp")
		};

		/// <summary>
		/// Static initializers run in textual order, so this index must stay below All; placed
		/// above it, ToDictionary would get a null source. A duplicate Id in All makes ToDictionary
		/// throw while the class initializes. Get with a null id throws, because Dictionary rejects
		/// null keys.
		/// </summary>
		private static readonly Dictionary<string, HotkeyAction> _byId =
			All.ToDictionary(a => a.Id);

		/// <summary>
		/// Looks up an action by id; returns null if unknown.
		/// </summary>
		public static HotkeyAction Get(string id)
			=> _byId.TryGetValue(id, out var action) ? action : null;
	}
}
