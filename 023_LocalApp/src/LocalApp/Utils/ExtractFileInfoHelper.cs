/*
 * Declares shell32 P/Invoke entry points for ShellExecuteEx and SHGetFileInfo, the flag and
 * file-attribute constants passed to them, and the structs they fill or read.
 */
using System.Runtime.InteropServices;

namespace LocalApp.Utils
{
  public static class ExtractFileInfoHelper
  {
    public const uint SHGFI_ICON = 0x100;
    public const uint SHGFI_LARGEICON = 0x0;
    public const uint SHGFI_SMALLICON = 0x1;
    public const uint SHGFI_OPENICON = 0x2;
    public const uint SHGFI_TYPENAME = 0x400;
    public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
    public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
    public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

    [DllImport("shell32.dll")]
    public static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

    [DllImport("shell32.dll")]
    public static extern nint SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi,
      uint cbSizeFileInfo,
      uint uFlags);

    /// <summary>
    /// Field order and types must match the native layout, since the struct marshals sequentially.
    /// Callers set cbSize to its marshalled size.
    /// </summary>
    public struct SHELLEXECUTEINFO
    {
      public int cbSize;
      public uint fMask;
      public nint hwnd;
      public string lpVerb;
      public string lpFile;
      public string lpParameters;
      public string lpDirectory;
      public int nShow;
      public nint hInstApp;
      public nint lpIDList;
      public string lpClass;
      public nint hkeyClass;
      public uint dwHotKey;
      public nint hIcon;
      public nint hProcess;
    }

    public struct SHFILEINFO
    {
      public nint hIcon;
      public nint iIcon;
      public uint dwAttributes;
      /// <summary>
      /// ByValTStr stores both strings as fixed-size inline buffers inside the struct rather than
      /// as pointers. The SHGetFileInfo size argument is taken from Marshal.SizeOf.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
      public string szTypeName;
    }
  }
}
