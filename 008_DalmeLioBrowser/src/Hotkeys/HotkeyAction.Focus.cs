namespace DalmeLio.Browser.Hotkeys
{
	public sealed partial class HotkeyAction
	{
		/// <summary>
		/// Whether the action's gestures work while a DalmeLio window has the focus. Every action of
		/// the catalog is bound on the focused window (HotkeyBinder), none is a system-wide hotkey,
		/// so they can all clash with one another.
		/// </summary>
		public bool IsActiveInFocus => true;
	}
}
