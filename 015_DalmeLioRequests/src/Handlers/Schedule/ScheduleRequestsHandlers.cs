/*
 * Stores schedules in the user database's ScheduleItem collection and pushes a notification after
 * each add, update or removal. Add and update throw ArgumentNullException when the request carries
 * no model. Each push is awaited only after the store call has returned, so a listener that reads
 * the collection sees the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.Schedule;
using DalmeLio.Requests.Notifications.Schedule;
using DalmeLio.Requests.Requests.Schedule;
using MediatR;
using Serilog;

namespace DalmeLio.Requests.Handlers.Schedule
{
    /// <summary>
    /// Keeps the stored schedules in the "user" database (the same ScheduleItem collection the
    /// BackupSync module reads) and tells listeners about every change.
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class ScheduleRequestsHandlers :
        BaseRequestHandler,
        IRequestHandler<AddNewScheduleRequest, string>,
        IRequestHandler<GetAllScheduleRequest, List<ScheduleItem>>,
        IRequestHandler<RemoveScheduleRequest>,
        IRequestHandler<UpdateScheduleRequest>
    {
        private readonly IStorageService _storageService;
        private readonly ITriggerService _triggerService;

        public ScheduleRequestsHandlers(IStorageService storageService, ITriggerService triggerService, ILogger logger) : base(logger)
        {
            _storageService = storageService;
            _triggerService = triggerService;
        }

        /// <summary>
        /// Resolved again on every use instead of being cached, so each call reaches the current
        /// ScheduleItem collection of the user database.
        /// </summary>
        private IDatabaseCollection<ScheduleItem> Schedules => _storageService.GetUserCollection<ScheduleItem>();

        /// <summary>
        /// The id and the added time are assigned here, overwriting whatever the model carried.
        /// </summary>
        public async Task<string> Handle(AddNewScheduleRequest request, CancellationToken cancellationToken)
        {
            var item = request.Model ?? throw new ArgumentNullException(nameof(request.Model));
            item.Id = Guid.NewGuid().ToString();
            item.Added = DateTime.Now;

            Schedules.Insert(item);
            await _triggerService.Push(new ScheduleAdded { Item = item });
            // The returned id is the new GUID string, which callers need for later update or
            // remove requests.
            return item.Id;
        }

        public Task<List<ScheduleItem>> Handle(GetAllScheduleRequest request, CancellationToken cancellationToken)
        {
            // Null entries are dropped and the rest sorted oldest first by Added, the opposite of
            // the recent files order: schedules added at 09:00 and 08:00 come back with the 08:00
            // one first.
            return Task.FromResult(Schedules.FindAll().Where(c => c != null).OrderBy(c => c.Added).ToList());
        }

        /// <summary>
        /// Nothing is pushed for an id that was not stored.
        /// </summary>
        public async Task<Unit> Handle(RemoveScheduleRequest request, CancellationToken cancellationToken)
        {
            // A null or empty id stops here before Delete is called, so the store is not touched.
            if (!string.IsNullOrEmpty(request.Id) && Schedules.Delete(request.Id))
            {
                await _triggerService.Push(new ScheduleRemoved { Id = request.Id });
            }

            return Unit.Value;
        }

        public async Task<Unit> Handle(UpdateScheduleRequest request, CancellationToken cancellationToken)
        {
            var item = request.Model ?? throw new ArgumentNullException(nameof(request.Model));
            // The push below does not depend on what Update reports.
            Schedules.Update(item);
            await _triggerService.Push(new ScheduleUpdated { Item = item });
            return Unit.Value;
        }
    }
}
