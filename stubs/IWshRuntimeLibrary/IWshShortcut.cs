// Replacement for the Windows Script Host interop assembly (IWshRuntimeLibrary): the IWshShortcut COM interface
// that WScript.Shell's CreateShortcut returns. The members are declared in the type library's order (a COM
// interface is called through its vtable), so the cast of the late-bound COM object works on Windows.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName { get; }

        [DispId(1000)]
        string Arguments { get; set; }

        [DispId(1001)]
        string Description { get; set; }

        [DispId(1002)]
        string Hotkey { get; set; }

        [DispId(1003)]
        string IconLocation { get; set; }

        [DispId(1004)]
        string RelativePath { set; }

        [DispId(1005)]
        string TargetPath { get; set; }

        [DispId(1006)]
        int WindowStyle { get; set; }

        [DispId(1007)]
        string WorkingDirectory { get; set; }

        [DispId(2000)]
        void Load(string PathLink);

        [DispId(2001)]
        void Save();
    }
}
