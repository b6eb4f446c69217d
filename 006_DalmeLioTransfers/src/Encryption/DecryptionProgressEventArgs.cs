/*
 * Event data holding one float progress value, set once by the constructor and read-only
 * afterward.
 */
using System;

namespace DalmeLio.Transfers.Encryption
{
    public class DecryptionProgressEventArgs : System.EventArgs
    {
        private readonly float _progress;

        public DecryptionProgressEventArgs(float progress) => _progress = progress;
        public float Progress => _progress;
    }
}
