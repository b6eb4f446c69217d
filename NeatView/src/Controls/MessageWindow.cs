using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Input;

namespace NeatView.Controls
{
    /// <summary>
    /// A hidden native window owned by the main window (<see cref="CustomChromeWindow.MsgWnd"/>)
    /// that receives what Windows and other instances send to the application:
    /// - WM_HOTKEY for the global hotkeys registered through it, raised as <see cref="HotkeyAction"/>;
    /// - custom messages registered by name (<see cref="RegisterCustomMessage"/>), sent either as
    ///   the registered window message or as WM_COPYDATA carrying a string parameter, raised as
    ///   <see cref="CustomMessage"/>;
    /// - every other message goes to <see cref="MsgHandler"/> (e.g. WM_DEVICECHANGE).
    /// Other processes find it by its caption, <see cref="Caption"/>.
    /// </summary>
    public sealed class MessageWindow : NativeWindow, IDisposable
    {
        /// <summary>Caption of every message window, so other instances can find it.</summary>
        public const string Caption = "NeatView.MessageWindow";

        private const int WM_HOTKEY = 0x0312;
        private const int WM_COPYDATA = 0x004A;

        private static readonly Dictionary<int, string> CustomMessages = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _hotkeys = new Dictionary<int, string>();
        private int _nextHotkeyId = 1;
        private bool _disposed;

        public MessageWindow()
        {
            CreateHandle(new CreateParams
            {
                Caption = Caption,
                // A plain hidden top-level window (not HWND_MESSAGE), so that EnumWindows finds it
                // and broadcasts reach it.
                Style = 0,
                ExStyle = 0x00000080, // WS_EX_TOOLWINDOW: no taskbar button
            });
        }

        /// <summary>Raised when a hotkey registered with <see cref="RegisterHotkey"/> is pressed.</summary>
        public event EventHandler<HotkeyActionArgs> HotkeyAction;

        /// <summary>Raised when a registered custom message arrives.</summary>
        public event EventHandler<CustomMessageArgs> CustomMessage;

        /// <summary>Gets every message that is neither a hotkey nor a custom message.</summary>
        public Action<Message> MsgHandler { get; set; }

        /// <summary>
        /// Registers a custom message by name (system-wide) and returns its message id. The same
        /// name gives the same id in every process.
        /// </summary>
        public static int RegisterCustomMessage(string messageId)
        {
            if (string.IsNullOrEmpty(messageId))
                throw new ArgumentNullException(nameof(messageId));
            int id = (int)RegisterWindowMessage(messageId);
            if (id == 0)
                throw new InvalidOperationException("RegisterWindowMessage failed for " + messageId);
            lock (CustomMessages)
                CustomMessages[id] = messageId;
            return id;
        }

        /// <summary>
        /// Sends a custom message to a message window: with a parameter as WM_COPYDATA (the
        /// parameter as UTF-16 text), without one as the registered message. Returns false when
        /// the window did not take it.
        /// </summary>
        public static bool Send(IntPtr window, string messageId, string parameter)
        {
            int id = (int)RegisterWindowMessage(messageId);
            if (id == 0)
                return false;

            if (parameter == null)
                return SendMessage(window, id, IntPtr.Zero, IntPtr.Zero) != IntPtr.Zero;

            IntPtr data = Marshal.StringToHGlobalUni(parameter);
            try
            {
                var cds = new COPYDATASTRUCT
                {
                    dwData = (IntPtr)id,
                    cbData = (parameter.Length + 1) * 2,
                    lpData = data,
                };
                IntPtr cdsPtr = Marshal.AllocHGlobal(Marshal.SizeOf<COPYDATASTRUCT>());
                try
                {
                    Marshal.StructureToPtr(cds, cdsPtr, false);
                    return SendMessage(window, WM_COPYDATA, IntPtr.Zero, cdsPtr) != IntPtr.Zero;
                }
                finally
                {
                    Marshal.FreeHGlobal(cdsPtr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// Registers a global hotkey for an action; pressing it raises <see cref="HotkeyAction"/>
        /// with the action id. A previous hotkey of the same action is replaced. Returns false
        /// when Windows refuses (the combination is taken).
        /// </summary>
        public bool RegisterHotkey(string actionId, ModifierKeys modifiers, Key key)
        {
            UnregisterHotkey(actionId);
            int vk = KeyInterop.VirtualKeyFromKey(key);
            if (vk == 0)
                return false;

            int id = _nextHotkeyId++;
            const uint MOD_NOREPEAT = 0x4000;
            if (!RegisterHotKey(Handle, id, (uint)modifiers | MOD_NOREPEAT, (uint)vk))
                return false;
            _hotkeys[id] = actionId;
            return true;
        }

        /// <summary>Removes the hotkey of an action, if any.</summary>
        public void UnregisterHotkey(string actionId)
        {
            foreach (var pair in new List<KeyValuePair<int, string>>(_hotkeys))
            {
                if (pair.Value != actionId)
                    continue;
                UnregisterHotKey(Handle, pair.Key);
                _hotkeys.Remove(pair.Key);
            }
        }

        /// <summary>Removes every hotkey registered through this window.</summary>
        public void UnregisterAllHotkeys()
        {
            foreach (var id in _hotkeys.Keys)
                UnregisterHotKey(Handle, id);
            _hotkeys.Clear();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY)
            {
                if (_hotkeys.TryGetValue(m.WParam.ToInt32(), out var actionId))
                {
                    HotkeyAction?.Invoke(this, new HotkeyActionArgs(actionId));
                    return;
                }
            }
            else if (m.Msg == WM_COPYDATA && m.LParam != IntPtr.Zero)
            {
                var cds = Marshal.PtrToStructure<COPYDATASTRUCT>(m.LParam);
                string name;
                lock (CustomMessages)
                    CustomMessages.TryGetValue(cds.dwData.ToInt32(), out name);
                if (name != null)
                {
                    string parameter = cds.lpData == IntPtr.Zero ? null : Marshal.PtrToStringUni(cds.lpData, Math.Max(0, cds.cbData / 2 - 1));
                    CustomMessage?.Invoke(this, new CustomMessageArgs(name, parameter));
                    m.Result = (IntPtr)1;
                    return;
                }
            }
            else
            {
                string name;
                lock (CustomMessages)
                    CustomMessages.TryGetValue(m.Msg, out name);
                if (name != null)
                {
                    CustomMessage?.Invoke(this, new CustomMessageArgs(name, null));
                    m.Result = (IntPtr)1;
                    return;
                }
            }

            MsgHandler?.Invoke(m);
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (Handle != IntPtr.Zero)
            {
                UnregisterAllHotkeys();
                DestroyHandle();
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
