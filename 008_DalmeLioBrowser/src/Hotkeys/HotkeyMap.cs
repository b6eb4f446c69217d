using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Settings;

namespace DalmeLio.Browser.Hotkeys
{
    /// <summary>
    /// Catalog of the browser's keyboard shortcuts. Defaults live here; per-install overrides
    /// live in <see cref="SettingsHotkeys"/>. <see cref="Changed"/> fires after any mutation.
    /// </summary>
    public static class HotkeyMap
    {
        public static event EventHandler Changed;

        private static SettingsHotkeys Settings
        {
            // The settings object is fetched once on first use and cached, so every later change
            // and save goes through that one instance.
            get => _settings ?? (_settings = SettingsProvider.Instance.GetSettings<SettingsHotkeys>());
        }

        private static SettingsHotkeys _settings;

        public static IReadOnlyList<HotkeyGesture> GetGestures(string actionId)
        {
            var action = HotkeyActions.Get(actionId);
            if (action == null)
            {
                // Unknown action ids give an empty list rather than null, so GetDisplay yields an
                // empty string for them.
                return Array.Empty<HotkeyGesture>();
            }

            // A key that is present always wins over the defaults, even when its stored value does
            // not parse to a gesture.
            if (Settings.Overrides.TryGetValue(actionId, out var raw))
            {
                // Override present — explicit empty clears the action without falling back to defaults.
                var single = HotkeyGesture.Parse(raw);
                // An override holds at most one gesture, so overriding an action that has several
                // default gestures leaves it with one or none.
                return single == null ? Array.Empty<HotkeyGesture>() : new[] { single };
            }

            // With no override stored, every default gesture of the action applies.
            return action.Defaults;
        }

        /// <summary>
        /// Pre-formatted gesture string suitable for an InputGestureText binding
        /// (e.g. "F2", "Ctrl+V", "Del"). Empty when the action has no gesture.
        /// </summary>
        public static string GetDisplay(string actionId)
        {
            return string.Join(", ", GetGestures(actionId).Select(g => g.ToString()));
        }

        public static bool IsOverridden(string actionId) => Settings.Overrides.ContainsKey(actionId);

        public static void SetOverride(string actionId, HotkeyGesture gesture)
        {
            var action = HotkeyActions.Get(actionId);
            // Unknown or non-configurable actions are left unchanged, and neither Save nor Changed
            // runs.
            if (action == null || !action.Configurable)
            {
                return;
            }

            // A null gesture is stored as an empty string, which GetGestures reads as "cleared",
            // not as "use defaults".
            var serialized = gesture?.ToString() ?? string.Empty;

            // Setting back to the action's default gesture is the same as "no override" — drop
            // the entry rather than persisting a value that essentially means "use code default".
            if (Equals(action, gesture))
            {
                Settings.Overrides.Remove(actionId);
            }
            else
            {
                Settings.Overrides[actionId] = serialized;
            }

            Settings.Save();
            Changed?.Invoke(null, EventArgs.Empty);
        }

        public static void ClearOverride(string actionId)
        {
            // Remove returns false when there was no override, so nothing is saved and Changed
            // does not fire.
            if (!Settings.Overrides.Remove(actionId))
            {
                return;
            }

            Settings.Save();
            Changed?.Invoke(null, EventArgs.Empty);
        }

        public static void ResetAll()
        {
            // Nothing to clear, so the settings are not saved and no Changed event is raised.
            if (Settings.Overrides.Count == 0)
            {
                return;
            }

            Settings.Overrides.Clear();
            Settings.Save();
            Changed?.Invoke(null, EventArgs.Empty);
        }

        public static HotkeyAction FindConflict(string actionId, HotkeyGesture gesture)
        {
            if (gesture == null)
            {
                return null;
            }

            // Only actions active in focus are compared, and each one uses its effective gestures,
            // so overrides count too.
            return HotkeyActions.All.FirstOrDefault(a =>
                !string.Equals(a.Id, actionId, StringComparison.Ordinal)
                && a.IsActiveInFocus
                && GetGestures(a.Id).Any(g => g.Equals(gesture)));
        }

        private static bool Equals(HotkeyAction action, HotkeyGesture gesture)
        {
            // "Equal to default" — for explicitly-empty defaults the user's intent is
            // "no gesture", and clearing the override is the right action.
            if (gesture == null)
            {
                return action.Defaults.Count == 0;
            }

            // An action with several defaults never counts as equal, so a single gesture always
            // stays stored as an override for it.
            return action.Defaults.Count == 1 && action.Defaults[0].Equals(gesture);
        }
    }
}
