/*
 * Event data for one file in a transfer moving from one ItemTransferState to another; all values
 * are set once in the constructor and are read-only.
 */
using System;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.EventArgs
{
    public class TransferItemStateChangedEventArgs : System.EventArgs
    {
        private readonly Transfers.Transfer transfer;
        private readonly TransferFile item;
        private readonly ItemTransferState newState;
        private readonly ItemTransferState oldState;
        
        /// <summary>
        /// The new state comes before the old one in the parameters, so swapping them at a call
        /// site reverses the reported change.
        /// </summary>
        public TransferItemStateChangedEventArgs(Transfers.Transfer transfer, TransferFile item, ItemTransferState newState, ItemTransferState oldState)
        {
            this.transfer = transfer;
            this.item = item;
            this.newState = newState;
            this.oldState = oldState;
        }
        
        public Transfers.Transfer Transfer => transfer;
        
        public TransferFile Item => item;
        
        public ItemTransferState NewState => newState;
        
        public ItemTransferState OldState => oldState;
    }
}
