/*
 * Stores, edits and lists note records in the storage service's user collection. Creation inserts
 * a new record under a fresh GUID id. The three edit commands (content, name and category, star)
 * all go through Change, which finds the note by id, applies the edit, stamps Updated and writes
 * it back inside one static lock. Deletion removes by id directly, outside that lock. Listing
 * orders by Updated, so any edit moves a note to the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services.Storage;
using DalmeLio.Models.Notes;
using DalmeLio.Requests.Requests.Notes;
using MediatR;
using Serilog;

namespace DalmeLio.Requests.Handlers.Notes
{
    /// <summary>
    /// Keeps the user's notes in the "user" database. Every change stamps the note's Updated time;
    /// a change to a note that no longer exists is logged and dropped.
    /// </summary>
    [Obfuscation(Exclude = true, Feature = "renaming")]
    public class NotesRequestsHandlers :
        BaseRequestHandler,
        IRequestHandler<CreateNoteRequest, NoteItem>,
        IRequestHandler<UpdateNoteCommand>,
        IRequestHandler<RenameNoteCommand>,
        IRequestHandler<ToggleStarCommand>,
        IRequestHandler<DeleteNoteCommand>,
        IRequestHandler<GetAllNotesRequests, List<NoteItem>>
    {
        /// <summary>
        /// Static, so every handler instance shares one lock however many are created; Change is
        /// its only user here.
        /// </summary>
        private static readonly object Sync = new object();

        private readonly IStorageService _storageService;

        public NotesRequestsHandlers(IStorageService storageService, ILogger logger) : base(logger)
        {
            _storageService = storageService;
        }

        /// <summary>
        /// Fetched on each access rather than kept in a field, so every call works on whatever
        /// collection the storage service returns at that moment.
        /// </summary>
        private IDatabaseCollection<NoteItem> Notes => _storageService.GetUserCollection<NoteItem>();

        /// <summary>
        /// The new note is empty; a blank category is stored as null.
        /// </summary>
        public Task<NoteItem> Handle(CreateNoteRequest request, CancellationToken cancellationToken)
        {
            // One timestamp for both fields, so a new note's Created and Updated compare equal and
            // it lists first until something newer changes.
            var now = DateTime.Now;
            var note = new NoteItem
            {
                Id = Guid.NewGuid().ToString(),
                Name = request.Name,
                Category = string.IsNullOrWhiteSpace(request.Category) ? null : request.Category,
                Created = now,
                Updated = now,
                Content = string.Empty,
                IsStarred = false
            };

            Notes.Insert(note);
            return Task.FromResult(note);
        }

        public Task<Unit> Handle(UpdateNoteCommand request, CancellationToken cancellationToken)
        {
            // A null content becomes an empty string, the same value a newly created note starts
            // with.
            Change(request.Id, note => note.Content = request.Content ?? string.Empty);
            return Task.FromResult(Unit.Value);
        }

        public Task<Unit> Handle(RenameNoteCommand request, CancellationToken cancellationToken)
        {
            Change(request.Id, note =>
            {
                note.Name = request.Name;
                // Same rule as creation: an empty or whitespace-only category such as "  " is
                // stored as null.
                note.Category = string.IsNullOrWhiteSpace(request.Category) ? null : request.Category;
            });
            return Task.FromResult(Unit.Value);
        }

        public Task<Unit> Handle(ToggleStarCommand request, CancellationToken cancellationToken)
        {
            // The flip reads the stored value inside Change's lock, so two quick toggles give
            // starred then unstarred rather than both writing the same value.
            Change(request.Id, note => note.IsStarred = !note.IsStarred);
            return Task.FromResult(Unit.Value);
        }

        public Task<Unit> Handle(DeleteNoteCommand request, CancellationToken cancellationToken)
        {
            // A null or empty id is ignored rather than passed to Delete.
            if (!string.IsNullOrEmpty(request.Id))
            {
                Notes.Delete(request.Id);
            }

            return Task.FromResult(Unit.Value);
        }

        /// <summary>
        /// Most recently changed first.
        /// </summary>
        public Task<List<NoteItem>> Handle(GetAllNotesRequests request, CancellationToken cancellationToken)
        {
            // Null records are skipped; notes with equal Updated times keep the order FindAll
            // returned them in, since the sort is stable.
            var notes = Notes.FindAll()
                .Where(c => c != null)
                .OrderByDescending(c => c.Updated)
                .ToList();
            return Task.FromResult(notes);
        }

        /// <summary>
        /// Reads, changes and writes back one note under a lock, so two quick edits of the same
        /// note cannot undo each other.
        /// </summary>
        private void Change(string id, Action<NoteItem> change)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            lock (Sync)
            {
                var collection = Notes;
                var note = collection.FindById(id);
                if (note == null)
                {
                    Logger?.Warning("Note {0} not found", id);
                    return;
                }

                change(note);
                // Stamped after every edit, a toggle included, so the edited note moves to the top
                // of the list.
                note.Updated = DateTime.Now;
                collection.Update(note);
            }
        }
    }
}
