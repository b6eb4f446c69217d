/*
 * Turns key presses into a hotkey string instead of typed text. OnPreviewKeyDown catches each key
 * before the TextBox sees it, lets focus keys through, clears on Backspace or Delete, skips lone
 * modifiers and otherwise formats the combination into Hotkey. OnHotkeyChanged then copies Hotkey
 * into the displayed Text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NeatView.Controls
{
    /// <summary>
    /// A read-only text box that records a key combination (e.g. "Ctrl+Shift+K") instead of
    /// text. Backspace or Delete without modifiers clears it; Tab and Escape are left to the host.
    /// </summary>
    public class HotkeyBox : TextBox
    {
        /// <summary>
        /// Binds two-way by default, so a recorded combination flows back to the bound source
        /// without Mode=TwoWay being set in XAML.
        /// </summary>
        public static readonly DependencyProperty HotkeyProperty =
            DependencyProperty.Register(nameof(Hotkey), typeof(string), typeof(HotkeyBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHotkeyChanged));

        public HotkeyBox()
        {
            IsReadOnly = true;
            IsReadOnlyCaretVisible = false;
            IsUndoEnabled = false;
        }

        public string Hotkey
        {
            get => (string)GetValue(HotkeyProperty);
            set => SetValue(HotkeyProperty, value);
        }

        private static void OnHotkeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HotkeyBox)d).Text = e.NewValue as string ?? string.Empty;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey. For
            // example, Alt+F4 arrives as System with SystemKey F4, and without this mapping the
            // box would record "Alt+System".
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var modifiers = Keyboard.Modifiers;

            // Focus navigation stays with the host (see HotkeysSettingsView).
            if ((key == Key.Tab || key == Key.Escape) && modifiers == ModifierKeys.None
                || key == Key.Tab && modifiers == ModifierKeys.Shift)
            {
                base.OnPreviewKeyDown(e);
                return;
            }

            // Marking the key handled keeps the base TextBox from processing it.
            e.Handled = true;

            if ((key == Key.Back || key == Key.Delete) && modifiers == ModifierKeys.None)
            {
                // Null rather than an empty string; OnHotkeyChanged shows null as empty text.
                Hotkey = null;
                return;
            }

            // A modifier on its own is not a hotkey yet.
            if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift
                or Key.RightShift or Key.LWin or Key.RWin or Key.None)
                return;

            Hotkey = Format(modifiers, key);
        }

        /// <summary>
        /// Modifiers always come out in the order Ctrl, Alt, Shift, Win, whatever order they were
        /// pressed in, so Shift then Ctrl then K gives "Ctrl+Shift+K". The key part comes from
        /// Key.ToString, so the digit 1 gives "D1".
        /// </summary>
        private static string Format(ModifierKeys modifiers, Key key)
        {
            var parts = new List<string>();
            if (modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
            if (modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
            if (modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
            if (modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
            parts.Add(key.ToString());
            return string.Join("+", parts);
        }
    }
}
