using DalmeLio.Core.Base;
using System;
using System.Threading.Tasks;
using Serilog;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// Responsible for reporting lack of free space at the destination and resolving it based on user preference.
    /// </summary>
    public class FreeSpaceChecker
    {
        private readonly Transfer transfer;

        public FreeSpaceChecker(Transfer transfer)
        {
            this.transfer = transfer;
        }

        /// <summary>
        /// Compares the amount of free space at the destination with amount of bytes that need to be transferred, asks the user how to resolve it if the free space is not sufficient.
        /// </summary>
        internal async Task EnsureEnoughSpace()
        {
            // relocation doesn't require additional space
            if (transfer.IsWithinStorage && transfer.Type == Enums.TransferType.Move)
            {
                return;
            }

            var needed = await GetAmountOfAdditionalBytesNeeded();
            // Only a Cancel answer stops the transfer; any other answer lets it continue despite
            // the shortfall.
            if (needed > 0)
            {
                NotEnoughSpaceAction res = await transfer.Resolver.ResolveNotEnoughSpace(this, needed, transfer.DestinationFolder);
                switch (res)
                {
                    case NotEnoughSpaceAction.Cancel: throw new TransferAbortedException();
                }
            }
        }

        /// <summary>
        /// Returns how many bytes the destination lacks for the rest of the transfer, never
        /// negative. Example: 10000 total, 4000 already sent, 5000 free gives 1000.
        /// </summary>
        public async Task<long> GetAmountOfAdditionalBytesNeeded()
        {
            try
            {
                var destinationConnectionManager = ConnectionManagerProvider.GetConnectionManager(transfer.DestinationAccount);
                var usage = await destinationConnectionManager.GetQuota(transfer.DestinationFolder);
                // No quota information or an unlimited quota counts as enough space.
                if (usage == null || usage.IsUnlimited)
                {
                    return 0;
                }

                var res = transfer.TotalSize - transfer.TransferredBytes - (usage.TotalSpace - usage.UsedSpace);

                return res < 0 ? 0 : res;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed testing if there is the space needed on drive {account}.", transfer.DestinationAccount.ProviderDisplayName);
                // A failed quota query is logged and treated as enough space, so the transfer is
                // not blocked by it.
                return 0;
            }
            
        }
    }
}
