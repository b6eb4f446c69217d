using System;
using System.Collections.Generic;

using DalmeLio.Core.Misc;

namespace DalmeLio.Core.Base
{
	/// <summary>
	/// Creates and caches the API instance that drives a given account.
	/// </summary>
	public static class ApiProvider
	{
		/// <summary>
		/// Keyed by account ID. Every lookup happens under the lock, so reads never run
		/// alongside a write in progress.
		/// </summary>
		private static readonly Dictionary<int, ApiBase> instances = new Dictionary<int, ApiBase>();
		private static readonly object syncLock = new object();

		public static ApiBase GetApi(this AccountBase account)
		{
			ApiBase result;

			lock (syncLock)
			{
				// The lookup and the insert share one lock, so two racing callers don't both
				// create an instance.
				if (!instances.TryGetValue(account.ID, out result))
				{
					// A driver type exported under the name "Api" wins; otherwise the base class
					// serves the account, and every operation on it throws.
					result = ContainerExtensions.BuildUp((ApiBase)Activator.CreateInstance(
						AccountsProvider.Instance.GetServiceExportedType(account.ProviderName, "Api")
						?? typeof(ApiBase),
						account), false);

					instances[account.ID] = result;
				}

				return result;
			}
		}

		/// <summary>
		/// Dropping the cached entry means the next GetApi builds a new driver, for example after
		/// the account has changed.
		/// </summary>
		public static void RemoveCachedApi(this AccountBase account)
		{
			lock (syncLock)
			{
				instances.Remove(account.ID);
			}
		}
	}
}
