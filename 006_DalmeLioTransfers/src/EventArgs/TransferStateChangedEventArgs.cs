/*
 * Event data for a change in a whole transfer's state, holding the transfer with its new and old
 * TransferState, all fixed at construction.
 */
using System;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.EventArgs
{
    public class TransferStateChangedEventArgs : System.EventArgs
    {
        private readonly Transfers.Transfer transfer;
        private readonly Transfers.TransferState newState;
        private readonly Transfers.TransferState oldState;
        
        /// <summary>
        /// As in the item-level event, the new state comes before the old one, so callers must pass
        /// them in that order.
        /// </summary>
        public TransferStateChangedEventArgs(Transfers.Transfer transfer, Transfers.TransferState newState, Transfers.TransferState oldState)
        {
            this.transfer = transfer;
            this.newState = newState;
            this.oldState = oldState;
        }
        
        public Transfers.Transfer Transfer => transfer;
        
        public Transfers.TransferState NewState => newState;
        
        public Transfers.TransferState OldState => oldState;
    }
}
