/*
 * Exposes backup operations by building one MediatR request or command per call and returning the
 * mediator's task. The service keeps no state of its own beyond the mediator, so every result,
 * such as the string from Add or the counts, comes straight from the matching handler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DalmeLio.Models.Backup;
using DalmeLio.Requests.Requests.Backup;

using MediatR;

namespace DalmeLio.Requests.Services.Implementation
{
    public class BackupRequestsService : RequestServiceBase, IBackupRequestsService
    {
        public BackupRequestsService(IMediator mediator) : base(mediator)
        {
        }

        /// <summary>
        /// RunImmediately travels with the model so the handler can start the new backup as part of
        /// adding it; the string result is whatever that handler returns.
        /// </summary>
        public Task<string> Add(BackupItem model, bool runImmediately)
        {
            return Mediator.Send(new AddNewBackupRequest { Model = model, RunImmediately = runImmediately });
        }

        /// <summary>
        /// OldModel defaults to null, so callers without the previous version still update and the
        /// handler gets null for it.
        /// </summary>
        public Task Update(BackupItem model, BackupItem oldModel = null)
        {
            return Mediator.Send(new UpdateBackupRequest { Model = model, OldModel = oldModel });
        }

        /// <summary>
        /// Both the backup and the run are sent, letting the handler find the run within that item.
        /// </summary>
        public Task RemoveRun(BackupItem model, BackupRun run)
        {
            return Mediator.Send(new RemoveBackupRunRequest { Model = model, Run = run });
        }

        public Task Remove(string id)
        {
            return Mediator.Send(new RemoveBackupRequest { Id = id });
        }

        /// <summary>
        /// Run and Stop address a backup only by its id and return no result.
        /// </summary>
        public Task Run(string id)
        {
            return Mediator.Send(new RunBackupCommand { Id = id });
        }

        public Task Stop(string id)
        {
            return Mediator.Send(new StopBackupCommand { Id = id });
        }

        public Task<bool> HasScheduledBackups()
        {
            return Mediator.Send(new HasScheduledBackupsRequest());
        }

        public Task<int> GetActiveCount()
        {
            return Mediator.Send(new GetActiveBackupsCount());
        }

        public Task<List<BackupItem>> GetAll()
        {
            return Mediator.Send(new GetAllBackupsRequest());
        }
    }
}
