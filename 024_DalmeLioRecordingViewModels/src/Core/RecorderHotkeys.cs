using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NeatView.Controls;

namespace DalmeLio.Recording.Core
{
	/// <summary>
	/// The global hotkeys of a running recording (stop, pause/resume). Shortcuts are in the form
	/// NeatView's HotkeyBox writes ("Ctrl+Alt+Shift+Win+Key"). They go through a message window of
	/// their own, made on first use on the UI thread.
	/// </summary>
	public sealed class RecorderHotkeys : IDisposable
	{
		MessageWindow _window;
		readonly Dictionary<string, Action> _actions = new Dictionary<string, Action>();
		int _nextId;

		/// <summary>
		/// Registers the shortcut for the action; false when the shortcut is empty or unreadable or
		/// Windows refuses it (another application owns it).
		/// </summary>
		public bool Register(string shortcut, Action action)
		{
			if (!TryParse(shortcut, out var modifiers, out var key))
				return false;
			if (_window == null)
			{
				_window = new MessageWindow();
				_window.HotkeyAction += OnHotkeyAction;
			}
			var actionId = "recorder-hotkey-" + (++_nextId);
			if (!_window.RegisterHotkey(actionId, modifiers, key))
				return false;
			_actions[actionId] = action;
			return true;
		}

		public void UnregisterAll()
		{
			_window?.UnregisterAllHotkeys();
			_actions.Clear();
		}

		void OnHotkeyAction(object sender, HotkeyActionArgs e)
		{
			if (_actions.TryGetValue(e.ActionId, out var action))
				action();
		}

		/// <summary>Reads "Ctrl+Shift+F9"-style text: any modifiers, then one key.</summary>
		public static bool TryParse(string shortcut, out ModifierKeys modifiers, out Key key)
		{
			modifiers = ModifierKeys.None;
			key = Key.None;
			if (string.IsNullOrWhiteSpace(shortcut))
				return false;
			var parts = shortcut.Split('+').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
			if (parts.Count == 0)
				return false;
			foreach (var part in parts.Take(parts.Count - 1))
			{
				switch (part.ToLowerInvariant())
				{
					case "ctrl":
					case "control":
						modifiers |= ModifierKeys.Control;
						break;
					case "alt":
						modifiers |= ModifierKeys.Alt;
						break;
					case "shift":
						modifiers |= ModifierKeys.Shift;
						break;
					case "win":
					case "windows":
						modifiers |= ModifierKeys.Windows;
						break;
					default:
						return false;
				}
			}
			return Enum.TryParse(parts[parts.Count - 1], true, out key) && key != Key.None;
		}

		public void Dispose()
		{
			UnregisterAll();
			if (_window != null)
			{
				_window.HotkeyAction -= OnHotkeyAction;
				_window.Dispose();
				_window = null;
			}
		}
	}
}
