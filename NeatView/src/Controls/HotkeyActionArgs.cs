using System;

namespace NeatView.Controls
{
    /// <summary>A registered hotkey was pressed.</summary>
    public class HotkeyActionArgs : EventArgs
    {
        public HotkeyActionArgs(string actionId)
        {
            ActionId = actionId;
        }

        /// <summary>The action the hotkey was registered for.</summary>
        public string ActionId { get; }
    }
}
