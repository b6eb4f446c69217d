/*
 * Command-line options for the browse verb: an optional positional local path plus named switches
 * for document creation, folder selection, opening the add-storage dialog or a settings page, and
 * install-lifecycle flags.
 */
using CommandLine;

namespace DalmeLio.Services.CommandLine
{
    /// <summary>
    /// isDefault makes the parser pick this verb when no verb is given, and Hidden keeps it out of
    /// the help listing.
    /// </summary>
    [Verb("browse", isDefault: true, Hidden = true, HelpText = "Opens app for browsing")]
    public class BrowseModeArgs : CommonArgs
    {
        [Value(0)]
        public string? LocalPath { get; set; }

        [Option("create-document", HelpText = "Create Document")]
        public string? CreateDocumentAt { get; set; }

        [Option("folder-id", HelpText = "Folder ID")]
        public string? FolderId { get; set; }

        [Option("squirrel-install")]
        public bool SquirrelInstall { get; set; }

        [Option("squirrel-updated")]
        public bool SquirrelUpdated { get; set; }

        [Option("squirrel-obsolete")]
        public bool SquirrelObsolete { get; set; }

        [Option("squirrel-firstrun")]
        public bool SquirrelFirstRun { get; set; }

        [Option("squirrel-uninstall")]
        public bool SquirrelUninstall { get; set; }

        [Option("add-storage")]
        public bool OpenAddStorageDialog { get; set; }

        [Option("settings-page")]
        public string? SettingsPageToOpen { get; set; }
    }
}
