/*
 * Settable record describing one shared entry: its name, its size stored as text rather than a
 * number, a URL, and whether it is a directory. It only stores these four values, which start as
 * null or false.
 */
namespace DalmeLio.Core.Misc
{
    public class SharedFileInfo
    {
        private string _name;
        private string _size;
        private string _url;
        private bool _isDirectory;

        public SharedFileInfo()
        {
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Size
        {
            get => _size;
            set => _size = value;
        }

        public string Url
        {
            get => _url;
            set => _url = value;
        }

        public bool IsDirectory
        {
            get => _isDirectory;
            set => _isDirectory = value;
        }
    }
}
