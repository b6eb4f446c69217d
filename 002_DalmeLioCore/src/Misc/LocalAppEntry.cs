using System.Collections.Generic;

namespace DalmeLio.Core.Misc
{
    /// <summary>
    /// A program on this computer that the user added to open files with.
    /// </summary>
    public class LocalAppEntry
    {
        public string Path { get; set; }

        public string AdditionalArguments { get; set; }

        public List<string> Notifications { get; set; } = new List<string>();
    }
}
