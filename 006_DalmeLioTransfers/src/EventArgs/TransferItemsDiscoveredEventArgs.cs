/*
 * Event data pairing a transfer with the number of items found in it, stored as a long and fixed
 * at construction.
 */
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.EventArgs
{
    public class TransferItemsDiscoveredEventArgs : System.EventArgs
    {
        private readonly Transfers.Transfer transfer;
        private readonly long itemsCount;
        
        public TransferItemsDiscoveredEventArgs(Transfers.Transfer transfer, long itemsCount)
        {
            this.transfer = transfer;
            this.itemsCount = itemsCount;
        }
        
        public Transfers.Transfer Transfer => transfer;
        
        public long ItemsCount => itemsCount;
    }
}
