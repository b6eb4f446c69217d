/*
 * Holds one keyboard action's id, name key, group key, configurable flag and default shortcuts,
 * all fixed at construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalmeLio.Browser.Hotkeys
{
	/// <summary>
	/// Describes a single configurable/known keyboard action in the application.
	/// </summary>
	public sealed partial class HotkeyAction
	{
		public HotkeyAction(string id, string nameKey, string groupKey, bool configurable, params string[] defaults)
		{
			Id = id;
			NameKey = nameKey;
			GroupKey = groupKey;
			Configurable = configurable;
			// Each default string goes through HotkeyGesture.Parse. Empty or unparseable strings
			// become null and are dropped, so an action given no defaults gets an empty list.
			Defaults = defaults.Select(HotkeyGesture.Parse).Where(g => g != null).ToList();
		}

		public string Id { get; }
		public string NameKey { get; }
		public string GroupKey { get; }
		public bool Configurable { get; }
		public IReadOnlyList<HotkeyGesture> Defaults { get; }
	}
}
