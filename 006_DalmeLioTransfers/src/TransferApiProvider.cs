using System;
using System.Collections.Generic;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Transfers
{
    /// <summary>
    /// Creates and caches the TransferApi instance of each account. A provider plug-in exports a
    /// type named "TransferApi" (a TransferApiBase with a constructor taking the account); an
    /// account whose plug-in has none is served by TransferApiBase itself.
    /// </summary>
    public static class TransferApiProvider
    {
        /// <summary>
        /// The exported type name looked up in the provider plug-in.
        /// </summary>
        public const string ExportedTypeName = "TransferApi";

        private static readonly Dictionary<int, TransferApiBase> Instances = new Dictionary<int, TransferApiBase>();
        private static readonly object SyncLock = new object();

        public static TransferApiBase GetTransferApi(this AccountBase account)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            lock (SyncLock)
            {
                if (Instances.TryGetValue(account.ID, out var existing))
                    return existing;

                var type = AccountsProvider.Instance?.GetServiceExportedType(account.ProviderName, ExportedTypeName);
                if (type == null || !typeof(TransferApiBase).IsAssignableFrom(type))
                    type = typeof(TransferApiBase);

                var api = (TransferApiBase)Activator.CreateInstance(type, account);
                // Injection needs the shared container; without one (e.g. in a bare test host) the
                // instance is used as created.
                if (ContainerService.GetContainer() != null)
                    api = api.BuildUp();

                Instances[account.ID] = api;
                return api;
            }
        }

        /// <summary>
        /// Drops the cached instance, e.g. after the account's credentials changed; a disposable
        /// instance is disposed.
        /// </summary>
        public static void RemoveCachedTransferApi(this AccountBase account)
        {
            if (account == null)
                return;

            TransferApiBase removed;
            lock (SyncLock)
            {
                if (!Instances.TryGetValue(account.ID, out removed))
                    return;
                Instances.Remove(account.ID);
            }

            if (removed is IDisposable disposable)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
