using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.BackupSync.Backup.Services;
using DalmeLio.Core.Base;
using DalmeLio.Models.Backup;
using DalmeLio.Requests.Requests.Backup;
using MediatR;
using Serilog;

namespace DalmeLio.BackupSync.Backup.Handlers
{
	/// <summary>
	/// Routes the backup requests sent by BackupRequestsService to the backup service. Kept from
	/// renaming so MediatR can still find it by reflection.
	/// </summary>
	[Obfuscation(Exclude = true, Feature = "renaming")]
	public class BackupRequestsHandlers :
		BaseRequestHandler,
		IRequestHandler<AddNewBackupRequest, string>,
		IRequestHandler<GetAllBackupsRequest, List<BackupItem>>,
		IRequestHandler<RemoveBackupRequest>,
		IRequestHandler<GetActiveBackupsCount, int>,
		IRequestHandler<RunBackupCommand>,
		IRequestHandler<StopBackupCommand>,
		IRequestHandler<UpdateBackupRequest>,
		IRequestHandler<RemoveBackupRunRequest>,
		IRequestHandler<HasScheduledBackupsRequest, bool>
	{
		private readonly IBackupService _backupService;

		public BackupRequestsHandlers(IBackupService backupService, ILogger logger) : base(logger)
		{
			_backupService = backupService;
		}

		/// <summary>
		/// Returns the id the service gives the new backup.
		/// </summary>
		public Task<string> Handle(AddNewBackupRequest request, CancellationToken cancellationToken)
		{
			return _backupService.Add(request.Model, request.RunImmediately);
		}

		public async Task<Unit> Handle(RemoveBackupRequest request, CancellationToken cancellationToken)
		{
			await _backupService.Remove(request.Id);
			return Unit.Value;
		}

		public Task<List<BackupItem>> Handle(GetAllBackupsRequest request, CancellationToken cancellationToken)
		{
			return _backupService.GetAll();
		}

		public Task<int> Handle(GetActiveBackupsCount request, CancellationToken cancellationToken)
		{
			return _backupService.GetActiveCount();
		}

		/// <summary>
		/// The old model goes along so the service can tell whether the job must be rescheduled.
		/// </summary>
		public async Task<Unit> Handle(UpdateBackupRequest request, CancellationToken cancellationToken)
		{
			await _backupService.Update(request.Model, request.OldModel);
			return Unit.Value;
		}

		public async Task<Unit> Handle(RunBackupCommand request, CancellationToken cancellationToken)
		{
			await _backupService.Run(request.Id);
			return Unit.Value;
		}

		/// <summary>
		/// Stopping is synchronous: the stored stop action of the running transfer is invoked.
		/// </summary>
		public Task<Unit> Handle(StopBackupCommand request, CancellationToken cancellationToken)
		{
			_backupService.Stop(request.Id);
			return Task.FromResult(Unit.Value);
		}

		public async Task<Unit> Handle(RemoveBackupRunRequest request, CancellationToken cancellationToken)
		{
			await _backupService.RemoveRun(request.Model, request.Run);
			return Unit.Value;
		}

		public Task<bool> Handle(HasScheduledBackupsRequest request, CancellationToken cancellationToken)
		{
			return _backupService.HasScheduledBackups();
		}
	}
}
