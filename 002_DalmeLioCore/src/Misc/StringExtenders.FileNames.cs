using System.IO;
using System.Linq;

namespace DalmeLio.Core.Misc
{
    public static class FileNameStringExtenders
    {
        /// <summary>Drops the characters a file or folder name may not contain.</summary>
        public static string RemoveInvalidChars(this string name)
        {
            if (name == null)
                return null;

            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Where(c => !invalid.Contains(c)).ToArray());
        }
    }
}
