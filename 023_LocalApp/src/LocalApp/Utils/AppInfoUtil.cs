namespace LocalApp.Utils
{
    /// <summary>
    /// Pieces of registered command lines ("open" verbs) that AppInfo recognises.
    /// </summary>
    public static class AppInfoUtil
    {
        /// <summary>
        /// The host whose command line names the real program in its second token, e.g.
        /// rundll32.exe "...\PhotoViewer.dll", ImageView_Fullscreen %1.
        /// </summary>
        public const string AppName = "rundll32.exe";

        public const string ExeExt = ".exe";

        /// <summary>
        /// Where a command line takes the file to open.
        /// </summary>
        public const string FilePlaceholder = "%1";

        public const string QuotedFilePlaceholder = "\"%1\"";

        public const string ExcessiveSpace = "  ";

        public const string SingleSpace = " ";
    }

    /// <summary>
    /// ASSOCF flags of the shell's AssocQueryString.
    /// </summary>
    [System.Flags]
    internal enum AssocFlags : uint
    {
        ASSOCF_NONE = 0x0,
        ASSOCF_INIT_NOREMAPCLSID = 0x1,
        ASSOCF_INIT_BYEXENAME = 0x2,
        ASSOCF_OPEN_BYEXENAME = 0x2,
        ASSOCF_INIT_DEFAULTTOSTAR = 0x4,
        ASSOCF_INIT_DEFAULTTOFOLDER = 0x8,
        ASSOCF_NOUSERSETTINGS = 0x10,
        ASSOCF_NOTRUNCATE = 0x20,
        ASSOCF_VERIFY = 0x40,
        ASSOCF_REMAPRUNDLL = 0x80,
        ASSOCF_NOFIXUPS = 0x100,
        ASSOCF_IGNOREBASECLASS = 0x200,
        ASSOCF_INIT_IGNOREUNKNOWN = 0x400
    }

    /// <summary>
    /// ASSOCSTR values of the shell's AssocQueryString.
    /// </summary>
    internal enum AssocStringType
    {
        ASSOCSTR_COMMAND = 1,
        ASSOCSTR_EXECUTABLE,
        ASSOCSTR_FRIENDLYDOCNAME,
        ASSOCSTR_FRIENDLYAPPNAME,
        ASSOCSTR_NOOPEN,
        ASSOCSTR_SHELLNEWVALUE,
        ASSOCSTR_DDECOMMAND,
        ASSOCSTR_DDEIFEXEC,
        ASSOCSTR_DDEAPPLICATION,
        ASSOCSTR_DDETOPIC,
        ASSOCSTR_INFOTIP,
        ASSOCSTR_QUICKTIP,
        ASSOCSTR_TILEINFO,
        ASSOCSTR_CONTENTTYPE,
        ASSOCSTR_DEFAULTICON,
        ASSOCSTR_SHELLEXTENSION
    }
}
