/*
 * Event data pairing a transfer with a float progress value; both are set once in the constructor
 * and only exposed for reading.
 */
using System;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.EventArgs
{
    public class TransferProgressUpdatedEventArgs : System.EventArgs
    {
        private readonly Transfers.Transfer transfer;
        private readonly float progress;
        
        public TransferProgressUpdatedEventArgs(Transfers.Transfer transfer, float progress)
        {
            this.transfer = transfer;
            this.progress = progress;
        }
        
        public Transfers.Transfer Transfer => transfer;
        
        public float Progress => progress;
    }
}
