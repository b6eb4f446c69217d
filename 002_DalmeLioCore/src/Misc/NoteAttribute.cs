/*
 * Attribute allowed only on classes; it holds one text value, set through the constructor and read
 * or changed through Note.
 */
using System;

namespace DalmeLio.Core.Misc
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NoteAttribute : Attribute
    {
        private string _note;

        public NoteAttribute(string note)
        {
            Note = note;
        }

        public string Note
        {
            get => _note;
            set => _note = value;
        }
    }
}
