using System.Collections.Generic;
using System.Linq;
using DalmeLio.Core.Base;

namespace DalmeLio.Core.Misc
{
    /// <summary>
    /// Rules of the free plan: it keeps at most <see cref="MaxConnections"/> storage connections,
    /// and only the providers of <see cref="FreeTierModule"/> are open to it.
    /// </summary>
    public static class FreePlan
    {
        public const int MaxConnections = 3;

        /// <summary>Assembly (module) name of the provider every plan may connect to.</summary>
        public const string FreeTierModule = "DalmeLio.BoxDrive";

        /// <summary>The connections kept when switching to the free plan without choosing: the first ones in the given order.</summary>
        public static List<AccountBase> DefaultKept(IEnumerable<AccountBase> accounts)
        {
            return accounts.Where(a => a != null).Take(MaxConnections).ToList();
        }

        /// <summary>The accounts whose ID is not among <paramref name="keptIds"/>, in their order.</summary>
        public static List<AccountBase> Removed(IEnumerable<AccountBase> accounts, IEnumerable<int> keptIds)
        {
            var kept = new HashSet<int>(keptIds ?? Enumerable.Empty<int>());
            return accounts.Where(a => a != null && !kept.Contains(a.ID)).ToList();
        }

        /// <summary>True for a connection the free plan allows without limits on its provider.</summary>
        public static bool IsFreeConnection(AccountBase account)
        {
            var module = account?.ProviderName;
            return module == FreeTierModule || module == FreeTierModule + "Managed";
        }
    }
}
