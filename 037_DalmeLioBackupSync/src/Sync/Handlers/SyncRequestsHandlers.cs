/*
 * Routes the MediatR add, list, remove and update sync requests straight to the sync service. The
 * add handler returns the new sync's id, and the remove and update handlers return Unit once the
 * service call completes.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using DalmeLio.BackupSync.Sync.Services;
using DalmeLio.Core.Base;
using DalmeLio.Models.Sync;
using DalmeLio.Requests.Requests.Sync;

using MediatR;

using Serilog;


namespace DalmeLio.BackupSync.Sync.Handlers
{
	[Obfuscation(Exclude = true, Feature = "renaming")]
	public class SyncRequestsHandlers : BaseRequestHandler,
			IRequestHandler<AddNewSyncRequest, string>,
			IRequestHandler<GetAllSyncRequest, List<SyncItem>>,
			IRequestHandler<RemoveSyncRequest>,
			IRequestHandler<UpdateSyncRequest>
	{
		private readonly ISyncService _syncService;

		public SyncRequestsHandlers(ISyncService syncService, ILogger logger) : base(logger)
		{
			_syncService = syncService;
		}

		/// <summary>
		/// The returned string is the id that Add generates, not one taken from the request.
		/// </summary>
		public Task<string> Handle(AddNewSyncRequest request, CancellationToken cancellationToken)
		{
			return _syncService.Add(request.Model);
		}

		/// <summary>
		/// These request types carry no result, so the handler awaits the service and then answers
		/// with Unit.Value to satisfy MediatR's Task&lt;Unit&gt; signature.
		/// </summary>
		public async Task<Unit> Handle(RemoveSyncRequest request, CancellationToken cancellationToken)
		{
			await _syncService.Remove(request.Id);
			return Unit.Value;
		}

		public async Task<List<SyncItem>> Handle(GetAllSyncRequest request, CancellationToken cancellationToken)
		{
			return await _syncService.GetAll();
		}

		public async Task<Unit> Handle(UpdateSyncRequest request, CancellationToken cancellationToken)
		{
			await _syncService.Update(request.Model);
			return Unit.Value;
		}
	}
}
