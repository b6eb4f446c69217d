using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using NeatView.Controls;

namespace NeatView.Misc
{
    /// <summary>
    /// Messages between instances of the application: each instance's main window owns a
    /// MessageWindow (caption MessageWindow.Caption) that takes named custom messages.
    /// </summary>
    public static class WindowProcUtil
    {
        /// <summary>Registers the custom messages this instance wants to receive.</summary>
        public static void RegisterCustomMessages(IEnumerable<string> messageIds)
        {
            if (messageIds == null)
                return;
            foreach (var id in messageIds)
                MessageWindow.RegisterCustomMessage(id);
        }

        /// <summary>
        /// Sends the custom message (with parameter, may be null) to the message windows of all
        /// processes named processName, this process only when includeCurrentProcess is set.
        /// Returns whether any window took it.
        /// </summary>
        public static bool SendWndMessageToAllProcesses(string messageId, string processName, string parameter, bool includeCurrentProcess)
        {
            var processIds = new HashSet<uint>();
            var currentId = (uint)Environment.ProcessId;
            foreach (var process in Process.GetProcessesByName(processName ?? string.Empty))
            {
                using (process)
                {
                    var id = (uint)process.Id;
                    if (id != currentId || includeCurrentProcess)
                        processIds.Add(id);
                }
            }

            if (processIds.Count == 0)
                return false;

            var windows = new List<IntPtr>();
            EnumWindows((hWnd, _) =>
            {
                GetWindowThreadProcessId(hWnd, out var pid);
                if (processIds.Contains(pid) && GetCaption(hWnd) == MessageWindow.Caption)
                    windows.Add(hWnd);
                return true;
            }, IntPtr.Zero);

            var sent = false;
            foreach (var window in windows)
                sent |= MessageWindow.Send(window, messageId, parameter);
            return sent;
        }

        private static string GetCaption(IntPtr hWnd)
        {
            var length = GetWindowTextLength(hWnd);
            if (length <= 0)
                return string.Empty;
            var text = new StringBuilder(length + 1);
            GetWindowText(hWnd, text, text.Capacity);
            return text.ToString();
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);
    }
}
