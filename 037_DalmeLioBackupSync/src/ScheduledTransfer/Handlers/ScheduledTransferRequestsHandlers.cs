/*
 * Receives MediatR requests about scheduled transfers and passes each one directly to
 * IScheduledTransferService. The class holds no state of its own apart from that service, and the
 * logger it hands to the base class. Handlers whose request has no result await the service and
 * then return Unit.Value. The handlers that return data pass the service's task straight through.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.BackupSync.ScheduledTransfer.Services;
using DalmeLio.Core.Base;
using DalmeLio.Models.ScheduledTransfer;
using DalmeLio.Requests.Requests.ScheduledTransfer;
using MediatR;
using Serilog;

namespace DalmeLio.BackupSync.ScheduledTransfer.Handlers
{
	/// <summary>
	/// One class serves all nine scheduled-transfer request types, and MediatR chooses the Handle
	/// overload from the request type.
	/// </summary>
	[Obfuscation(Exclude = true, Feature = "renaming")]
	public class ScheduledTransferRequestsHandlers :
		BaseRequestHandler,
		IRequestHandler<AddNewScheduledTransferRequest, string>,
		IRequestHandler<GetAllScheduledTransfersRequest, List<ScheduledTransferItem>>,
		IRequestHandler<RemoveScheduledTransferRequest>,
		IRequestHandler<GetActiveScheduledTransfersCount, int>,
		IRequestHandler<RunScheduledTransferCommand>,
		IRequestHandler<StopScheduledTransferCommand>,
		IRequestHandler<UpdateScheduledTransferRequest>,
		IRequestHandler<RemoveScheduledTransferRunRequest>,
		IRequestHandler<HasScheduledTransfersWithScheduleRequest, bool>
	{
		private readonly IScheduledTransferService _scheduledTransferService;

		public ScheduledTransferRequestsHandlers(IScheduledTransferService scheduledTransferService, ILogger logger) : base(logger)
		{
			_scheduledTransferService = scheduledTransferService;
		}

		public Task<string> Handle(AddNewScheduledTransferRequest request, CancellationToken cancellationToken)
		{
			// The service's task is returned directly, so its string result and any exception
			// reach the caller unchanged.
			return _scheduledTransferService.Add(request.Model, request.RunImmediately);
		}

		public async Task<Unit> Handle(RemoveScheduledTransferRequest request, CancellationToken cancellationToken)
		{
			await _scheduledTransferService.Remove(request.Id);
			return Unit.Value;
		}

		public Task<List<ScheduledTransferItem>> Handle(GetAllScheduledTransfersRequest request, CancellationToken cancellationToken)
		{
			return _scheduledTransferService.GetAll();
		}

		public Task<int> Handle(GetActiveScheduledTransfersCount request, CancellationToken cancellationToken)
		{
			return _scheduledTransferService.GetActiveCount();
		}

		public async Task<Unit> Handle(UpdateScheduledTransferRequest request, CancellationToken cancellationToken)
		{
			// OldModel is passed along so the service can compare the old and new models.
			await _scheduledTransferService.Update(request.Model, request.OldModel);
			return Unit.Value;
		}

		public async Task<Unit> Handle(RunScheduledTransferCommand request, CancellationToken cancellationToken)
		{
			await _scheduledTransferService.Run(request.Id);
			return Unit.Value;
		}

		public Task<Unit> Handle(StopScheduledTransferCommand request, CancellationToken cancellationToken)
		{
			// Stop is called without awaiting, and an already completed Unit is returned.
			_scheduledTransferService.Stop(request.Id);
			return Task.FromResult(Unit.Value);
		}

		public async Task<Unit> Handle(RemoveScheduledTransferRunRequest request, CancellationToken cancellationToken)
		{
			// The whole transfer model is passed together with the run, not just its id.
			await _scheduledTransferService.RemoveRun(request.Model, request.Run);
			return Unit.Value;
		}

		public async Task<bool> Handle(HasScheduledTransfersWithScheduleRequest request, CancellationToken cancellationToken)
		{
			return await _scheduledTransferService.HasScheduledTransfersWithSchedule();
		}
	}
}
