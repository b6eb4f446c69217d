using System.Collections.Generic;
using DalmeLio.Browser.Hotkeys;
using NeatView.Controls;

/// <summary>
/// The program's global hotkeys (e.g. the one that brings the main window up), registered with
/// Windows through the main window's message window, which raises HotkeyAction when one is pressed.
/// A hotkey is text such as "Ctrl+Alt+K" (the settings' format); empty text removes the hotkey.
/// </summary>
public static class HotkeyManager
{
    private static readonly Dictionary<string, string> Registered = new Dictionary<string, string>();
    private static MessageWindow messageWindow;

    /// <summary>
    /// Joins the message window; hotkeys registered before are registered with it now.
    /// </summary>
    public static void Initialize(MessageWindow window)
    {
        messageWindow = window;
        foreach (var pair in new List<KeyValuePair<string, string>>(Registered))
        {
            Register(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Sets the hotkey of an action, replacing its previous one. Returns false when the text is not
    /// a hotkey or Windows refuses it (another program holds the combination).
    /// </summary>
    public static bool RegisterHotKey(string actionId, string hotkey)
    {
        if (string.IsNullOrWhiteSpace(hotkey))
        {
            Registered.Remove(actionId);
            messageWindow?.UnregisterHotkey(actionId);
            return true;
        }

        Registered[actionId] = hotkey;
        return Register(actionId, hotkey);
    }

    /// <summary>
    /// Releases every hotkey (the program is closing).
    /// </summary>
    public static void Shutdown()
    {
        messageWindow?.UnregisterAllHotkeys();
        Registered.Clear();
        messageWindow = null;
    }

    private static bool Register(string actionId, string hotkey)
    {
        if (messageWindow == null)
        {
            return false;
        }

        if (!HotkeyGesture.TryParse(hotkey, out var gesture))
        {
            messageWindow.UnregisterHotkey(actionId);
            return false;
        }

        return messageWindow.RegisterHotkey(actionId, gesture.Modifiers, gesture.Key);
    }
}
