// Replacement for Microsoft.WindowsAPICodePack's shell objects (not served here): only the members
// DalmeLio calls. A file's description comes from its version resource (FileVersionInfo).
using System.Diagnostics;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        internal ShellObject(string path)
        {
            ParsingName = path;
            Properties = new ShellProperties(path);
        }

        public string ParsingName { get; }

        public ShellProperties Properties { get; }
    }

    public class ShellFile : ShellObject
    {
        private ShellFile(string path)
            : base(path)
        {
        }

        public string Path => ParsingName;

        public static ShellFile FromFilePath(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The file does not exist.", path);
            return new ShellFile(path);
        }
    }

    public class ShellProperties
    {
        internal ShellProperties(string path)
        {
            System = new SystemProperties(path);
        }

        public SystemProperties System { get; }
    }

    public class SystemProperties
    {
        private readonly string _path;

        internal SystemProperties(string path)
        {
            _path = path;
        }

        public ShellProperty<string> FileDescription => new ShellProperty<string>(FileVersionInfo.GetVersionInfo(_path).FileDescription);
    }

    public class ShellProperty<T>
    {
        internal ShellProperty(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
