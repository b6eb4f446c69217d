using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.Activity;
using DalmeLio.Requests.Requests.Activity;
using MediatR;
using Serilog;

namespace DalmeLio.Requests.Handlers.Activity
{
    /// <summary>
    /// Keeps the activity log in the "user" database: appends entries, reads them back newest
    /// first through an <see cref="ActivityQuery"/>, and clears them. The log is capped at
    /// <see cref="MaxEntries"/>; the oldest entries go first.
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class ActivityRequestsHandlers :
        BaseRequestHandler,
        IRequestHandler<AddActivityEntryRequest>,
        IRequestHandler<GetActivityRequest, List<ActivityEntry>>,
        IRequestHandler<ClearActivityRequest>
    {
        /// <summary>
        /// How many entries the log keeps.
        /// </summary>
        public const int MaxEntries = 10000;

        /// <summary>
        /// The cap is enforced every this many appends, so an append does not read the whole log.
        /// </summary>
        private const int TrimInterval = 100;

        /// <summary>
        /// Ordinal counter and append count per open database, created from the stored entries the
        /// first time a database is written to.
        /// </summary>
        private static readonly ConditionalWeakTable<IDatabase, LogState> States = new ConditionalWeakTable<IDatabase, LogState>();

        private readonly IStorageService _storageService;

        public ActivityRequestsHandlers(IStorageService storageService, ILogger logger) : base(logger)
        {
            _storageService = storageService;
        }

        /// <summary>
        /// A missing id or timestamp is filled in; the ordinal is always assigned here, one above
        /// the last one given in this database, so entries with the same timestamp keep their order.
        /// </summary>
        public Task<Unit> Handle(AddActivityEntryRequest request, CancellationToken cancellationToken)
        {
            var entry = request.Entry;
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(request.Entry));
            }

            var database = _storageService.GetUserDatabase();
            var collection = database.GetCollection<ActivityEntry>();
            var state = States.GetValue(database, _ => new LogState());

            lock (state)
            {
                if (!state.Loaded)
                {
                    state.LastOrdinal = collection.FindAll().Select(c => c.Ordinal).DefaultIfEmpty(0).Max();
                    state.Loaded = true;
                }

                if (string.IsNullOrEmpty(entry.Id))
                {
                    entry.Id = Guid.NewGuid().ToString();
                }

                if (entry.Timestamp == default)
                {
                    entry.Timestamp = DateTime.Now;
                }

                entry.Ordinal = ++state.LastOrdinal;
                collection.Insert(entry);

                if (++state.AppendsSinceTrim >= TrimInterval)
                {
                    state.AppendsSinceTrim = 0;
                    Trim(collection);
                }
            }

            return Task.FromResult(Unit.Value);
        }

        /// <summary>
        /// Newest first: by timestamp, then by ordinal. A null query keeps every entry.
        /// </summary>
        public Task<List<ActivityEntry>> Handle(GetActivityRequest request, CancellationToken cancellationToken)
        {
            var query = request.Query;
            IEnumerable<ActivityEntry> entries = Newest(_storageService.GetUserCollection<ActivityEntry>().FindAll());

            entries = query == null
                ? entries.Where(c => c != null)
                : entries.Where(query.Matches);

            if (query != null && query.Take > 0)
            {
                entries = entries.Take(query.Take);
            }

            return Task.FromResult(entries.ToList());
        }

        public Task<Unit> Handle(ClearActivityRequest request, CancellationToken cancellationToken)
        {
            _storageService.GetUserDatabase().DropCollection<ActivityEntry>();
            return Task.FromResult(Unit.Value);
        }

        private void Trim(IDatabaseCollection<ActivityEntry> collection)
        {
            try
            {
                foreach (var old in Newest(collection.FindAll()).Skip(MaxEntries).ToList())
                {
                    collection.Delete(old.Id);
                }
            }
            catch (Exception ex)
            {
                // Trimming is housekeeping: a failure leaves the log a little longer, nothing more.
                Logger?.Error(ex, "Activity log trim");
            }
        }

        private static IEnumerable<ActivityEntry> Newest(IEnumerable<ActivityEntry> entries)
        {
            return entries
                .Where(c => c != null)
                .OrderByDescending(c => c.Timestamp)
                .ThenByDescending(c => c.Ordinal);
        }

        private sealed class LogState
        {
            public bool Loaded;

            public long LastOrdinal;

            public int AppendsSinceTrim;
        }
    }
}
