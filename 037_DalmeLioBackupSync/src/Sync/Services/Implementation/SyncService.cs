using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using DalmeLio.BackupSync.Extensions;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.Sync;

using Serilog;


namespace DalmeLio.BackupSync.Sync.Services.Implementation
{
	public class SyncService : ISyncService
	{
		private readonly IStorageService _storageService;
		private readonly ILogger _logger;
		private readonly ITriggerService _triggerService;

		public SyncService(IStorageService storageService, ILogger logger, ITriggerService triggerService)
		{
			_storageService = storageService;
			_logger = logger;
			_triggerService = triggerService;
		}

		public Task<string> Add(SyncItem requestModel)
		{
			// The caller's Id and Added are overwritten, so a model submitted with an Id still
			// gets a fresh one.
			requestModel.Id = Guid.NewGuid().ToString();
			requestModel.Added = DateTime.Now;

			_storageService.AddSync(requestModel);

			// Listeners are notified only after storage accepts the item; if AddSync throws, no
			// notification is sent and no Id is returned.
			_triggerService.SendSyncAdded(requestModel);

			return Task.FromResult(requestModel.Id);
		}

		public Task Remove(string id)
		{
			_storageService.RemoveSync(id);

			// The removal is announced whether or not a sync with this id existed.
			_triggerService.SendSyncRemoved(id);

			return Task.CompletedTask;
		}

		public Task Update(SyncItem model)
		{
			_storageService.UpdateSync(model);

			_triggerService.SendSyncUpdated(model);

			return Task.CompletedTask;
		}

		public Task<List<SyncItem>> GetAll()
		{
			return Task.FromResult(_storageService.GetSyncs());
		}

		/// <summary>
		/// Completes immediately without touching storage, so a removed account currently leaves
		/// its syncs in place.
		/// </summary>
		public Task EnsureDeleted(int storageId)
		{
			return Task.CompletedTask;
		}
	}
}
