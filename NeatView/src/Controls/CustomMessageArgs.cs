using System;

namespace NeatView.Controls
{
    /// <summary>A custom message arrived (see <see cref="MessageWindow.RegisterCustomMessage"/>).</summary>
    public class CustomMessageArgs : EventArgs
    {
        public CustomMessageArgs(string messageId, string parameter)
        {
            MessageId = messageId;
            Parameter = parameter;
        }

        /// <summary>The message's registered name.</summary>
        public string MessageId { get; }

        /// <summary>The text sent with the message, or null.</summary>
        public string Parameter { get; }
    }
}
