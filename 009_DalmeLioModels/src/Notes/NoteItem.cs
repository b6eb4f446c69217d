/*
 * Stores one note: name, text content, optional category, starred flag, and created and updated
 * times as plain DateTime values.
 */
using System;

namespace DalmeLio.Models.Notes
{
    [Serializable]
    public class NoteItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public string Content { get; set; }

        public string Category { get; set; }

        public bool IsStarred { get; set; }
    }
}
