/*
 * Keeps sync definitions in the storage service and announces every add, update and removal
 * through the trigger service. Each change is written to storage before the matching trigger is
 * sent. The methods run synchronously and return completed tasks, apart from EnsureDeleted, which
 * awaits Remove for each affected sync.
 */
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

		/// <summary>
		/// Mutates the caller's model: any incoming Id or Added value is overwritten with a fresh
		/// GUID and the local time.
		/// </summary>
		public Task<string> Add(SyncItem requestModel)
		{
			requestModel.Id = Guid.NewGuid().ToString();
			requestModel.Added = DateTime.Now;

			_storageService.AddSync(requestModel);

			_triggerService.SendSyncAdded(requestModel);

			return Task.FromResult(requestModel.Id);
		}

		public Task Remove(string id)
		{
			_storageService.RemoveSync(id);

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
		/// Removes the syncs whose source or target lies on the removed account, as the other job
		/// services do for theirs.
		/// </summary>
		public async Task EnsureDeleted(int storageId)
		{
			foreach (var item in _storageService.GetSyncs())
			{
				// A sync matches when either its source or its target sits on the account. A null
				// folder never matches, and each matching sync goes through Remove, so its removal
				// trigger is sent too.
				if (item.SourceFolder?.AccountId == storageId || item.TargetFolder?.AccountId == storageId)
					await Remove(item.Id);
			}
		}
	}
}
