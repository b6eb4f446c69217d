using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace DalmeLio.Browser.Hotkeys
{
	/// <summary>
	/// A keyboard shortcut: a <see cref="Key"/> plus <see cref="ModifierKeys"/>.
	/// Supports serialization to/from strings like "Ctrl+Shift+N", "Ctrl+Oem2", "F2", "Alt+Enter".
	/// </summary>
	public sealed class HotkeyGesture : InputGesture, IEquatable<HotkeyGesture>
	{
		/// <summary>
		/// Friendly aliases accepted by <see cref="TryParse"/> so users can write
		/// readable shortcuts (e.g. "Ctrl+Comma") instead of the WPF enum names
		/// ("Ctrl+OemComma"). <see cref="ToString"/> emits the canonical friendly form.
		/// </summary>
		private static readonly Dictionary<string, Key> _aliases
			= new Dictionary<string, Key>(StringComparer.OrdinalIgnoreCase)
			{
				["Return"] = Key.Return,
				["Enter"] = Key.Return,
				["Back"] = Key.Back,
				["Backspace"] = Key.Back,
				["Delete"] = Key.Delete,
				["Del"] = Key.Delete,
				["Escape"] = Key.Escape,
				["Esc"] = Key.Escape,
				["Space"] = Key.Space,
				["Tab"] = Key.Tab,
				["Insert"] = Key.Insert,
				["Home"] = Key.Home,
				["End"] = Key.End,
				["PageUp"] = Key.Prior,
				["PageDown"] = Key.Next,
				["Up"] = Key.Up,
				["Down"] = Key.Down,
				["Left"] = Key.Left,
				["Right"] = Key.Right,
				["Semicolon"] = Key.Oem1,
				["/"] = Key.Oem2,
				["Tilde"] = Key.Oem3,
				["QuoteLeft"] = Key.Oem3,
				["OpenBracket"] = Key.Oem4,
				["CloseBracket"] = Key.Oem6,
				["Backslash"] = Key.Oem102,
				["Quote"] = Key.Oem7,
				["Comma"] = Key.OemComma,
				["Period"] = Key.OemPeriod,
				["Minus"] = Key.OemMinus,
				["Equals"] = Key.OemPlus,
			};

		public HotkeyGesture(Key key, ModifierKeys modifiers)
		{
			Key = key;
			Modifiers = modifiers;
		}

		public Key Key { get; }
		public ModifierKeys Modifiers { get; }

		/// <summary>
		/// True when this gesture is a single letter, digit or Space key
		/// without Ctrl, Alt or Win.
		/// </summary>
		public bool RequiresModifier
		{
			get
			{
				// Plain letters, digits or Space with only Shift would also fire while typing
				// text, hence the flag.
				bool isCharKey = (Key >= Key.A && Key <= Key.Z)
					|| (Key >= Key.D0 && Key <= Key.D9)
					|| Key == Key.Space;
				const ModifierKeys explicitModifiers = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Windows;
				return isCharKey && (Modifiers & explicitModifiers) == ModifierKeys.None;
			}
		}

		public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
		{
			if (!(inputEventArgs is KeyEventArgs keyArgs) ||
				(keyArgs.RoutedEvent != Keyboard.KeyDownEvent && keyArgs.RoutedEvent != Keyboard.PreviewKeyDownEvent))
			{
				return false;
			}

			// With Alt held WPF reports Key.System and the real key in SystemKey, so Alt+Left
			// would not match otherwise.
			Key key = keyArgs.Key == Key.System ? keyArgs.SystemKey : keyArgs.Key;
			if (key == Key.ImeProcessed)
			{
				key = keyArgs.ImeProcessedKey;
			}

			// A key without Ctrl, Alt or Win typed into a text field is text, not a hotkey.
			if ((Modifiers & (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Windows)) == ModifierKeys.None
				&& keyArgs.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase or System.Windows.Controls.PasswordBox)
			{
				return false;
			}

			// Modifiers must match exactly, so Ctrl+Shift+N does not fire Ctrl+N.
			return key == Key && keyArgs.KeyboardDevice.Modifiers == Modifiers;
		}

		/// <summary>
		/// Parses a serialized gesture like "Ctrl+Oem2" / "Alt+Home" / "F2".
		/// Returns null when the string is empty or unparseable.
		/// </summary>
		public static HotkeyGesture Parse(string text)
		{
			return TryParse(text, out var gesture) ? gesture : null;
		}

		public static bool TryParse(string text, out HotkeyGesture gesture)
		{
			gesture = null;
			if (string.IsNullOrWhiteSpace(text))
			{
				return false;
			}

			// Every token but the last is a modifier, so "Ctrl++" fails: its final token is empty.
			string[] tokens = text.Split('+');
			var modifiers = ModifierKeys.None;

			for (int i = 0; i < tokens.Length - 1; i++)
			{
				string token = tokens[i].Trim();
				switch (token.ToLowerInvariant())
				{
					// Empty tokens are skipped, so "Ctrl++N" parses as Ctrl+N.
					case "":
						break;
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
						// Any unknown modifier rejects the whole string instead of being ignored.
						return false;
				}
			}

			string keyToken = tokens[tokens.Length - 1].Trim();
			if (!TryParseKey(keyToken, out var key))
			{
				return false;
			}

			gesture = new HotkeyGesture(key, modifiers);
			return true;
		}

		private static bool TryParseKey(string token, out Key key)
		{
			key = Key.None;
			if (string.IsNullOrEmpty(token))
			{
				return false;
			}

			// Friendly aliases first (e.g. "Comma", "Enter", "Esc").
			if (_aliases.TryGetValue(token, out key))
			{
				return true;
			}

			// Single letters/digits: "A" -> Key.A, "5" -> Key.D5.
			if (token.Length == 1)
			{
				char upper = char.ToUpperInvariant(token[0]);
				if (upper >= 'A' && upper <= 'Z')
				{
					// The enum runs A to Z and D0 to D9 in order, so offsets work, e.g. 'C' gives
					// Key.A + 2.
					key = Key.A + (upper - 'A');
					return true;
				}
				if (upper >= '0' && upper <= '9')
				{
					key = Key.D0 + (upper - '0');
					return true;
				}
			}

			// NumPad: "Num0" -> Key.NumPad0 ... "Num9" -> Key.NumPad9
			if (token.StartsWith("Num", StringComparison.OrdinalIgnoreCase)
				&& token.Length == 4
				&& token[3] >= '0' && token[3] <= '9')
			{
				// "Num5" gives NumPad5; longer tokens like "NumLock" fall to the enum parse.
				key = Key.NumPad0 + (token[3] - '0');
				return true;
			}

			// Fallback to the WPF enum's own name (e.g. "Oem2", "F2", "OemPlus").
			return Enum.TryParse(token, true, out key) && key != Key.None;
		}

		public override string ToString()
		{
			// Modifiers always come out in Ctrl, Alt, Shift, Win order, so "Shift+Ctrl+N"
			// round-trips as "Ctrl+Shift+N".
			var parts = new List<string>(5);
			if ((Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				parts.Add("Ctrl");
			}
			if ((Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
			{
				parts.Add("Alt");
			}
			if ((Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
			{
				parts.Add("Shift");
			}
			if ((Modifiers & ModifierKeys.Windows) == ModifierKeys.Windows)
			{
				parts.Add("Win");
			}

			parts.Add(FormatKey(Key));
			return string.Join("+", parts);
		}

		private static string FormatKey(Key key)
		{
			// A-Z and F1-F24 read the same way as the WPF enum name.
			if (key >= Key.A && key <= Key.Z || (key >= Key.F1 && key <= Key.F24))
			{
				return key.ToString();
			}

			// Digits: WPF names them D0-D9; users type the bare digit.
			if (key >= Key.D0 && key <= Key.D9)
			{
				// Drops the leading "D", e.g. D5 becomes "5".
				return key.ToString().Substring(1);
			}

			// NumPad: WPF "NumPad0" -> friendly "Num0".
			if (key >= Key.NumPad0 && key <= Key.NumPad9)
			{
				// Drops "NumPad", six characters, e.g. NumPad7 becomes "Num7".
				return "Num" + key.ToString().Substring(6);
			}

			// Canonical friendly names for OEM keys and common navigation keys.
			switch (key)
			{
				// Each name here is an alias too, so ToString output parses back to the same key.
				case Key.Return: return "Enter";
				case Key.Back: return "Backspace";
				case Key.Delete: return "Delete";
				case Key.Escape: return "Escape";
				case Key.Oem1: return "Semicolon";
				case Key.Oem2: return "/";
				case Key.Oem3: return "Tilde";
				case Key.Oem4: return "OpenBracket";
				case Key.Oem6: return "CloseBracket";
				case Key.Oem102: return "Backslash";
				case Key.Oem7: return "Quote";
				case Key.OemComma: return "Comma";
				case Key.OemPeriod: return "Period";
				case Key.OemMinus: return "Minus";
				case Key.OemPlus: return "Equals";
				default: return key.ToString();
			}
		}

		public bool Equals(HotkeyGesture other)
		{
			return other != null && other.Key == Key && other.Modifiers == Modifiers;
		}

		public override bool Equals(object obj) => Equals(obj as HotkeyGesture);

		/// <summary>
		/// Matches Equals, which compares only Key and Modifiers, so equal gestures share a hash.
		/// </summary>
		public override int GetHashCode() => ((int)Key * 397) ^ (int)Modifiers;
	}
}
