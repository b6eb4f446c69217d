/*
 * Declares the default "browse" command-line verb and the switches that shape how the app opens.
 * The CommandLineParser library fills each attributed property from the arguments, while
 * PageToOpen carries no attribute and so is never filled by parsing.
 */
using CommandLine;
using DalmeLio.Core.Models;
using NeatView.ViewModels;

#pragma warning disable 1591

namespace DalmeLio.Models.CommandLineVerbs
{
    /// <summary>
    /// The second argument marks this as the default verb, so arguments without a verb name are
    /// parsed into this type.
    /// </summary>
    [Verb("browse", true, Hidden = true, HelpText = "Opens app for browsing")]
    public class BrowseVerb : LaunchVerb
    {
        /// <summary>
        /// Binds the first positional argument after any verb name.
        /// </summary>
        [Value(0)]
        public string LocalPath { get; set; }

        [Option("create-document",  HelpText = "Create Document")]
        public string CreateDocumentAt { get; set; }

        [Option("folder-id",  HelpText = "Folder ID (shortcut mode)")]
        public string FolderId { get; set; }

        [Option("account-id",  HelpText = "Account ID  (shortcut mode)")]
        public string AccountId { get; set; }

        /// <summary>
        /// Boolean options act as flags: present means true, absent leaves false.
        /// </summary>
        [Option("minimized")]
        public bool StartMinimized { get; set; }

        [Option("test-mode", Hidden = true)]
        public bool TestMode { get; set; }

        [Option("simulate-first-launch", Hidden = true)]
        public bool SimulateFirstLaunch { get; set; }

        #region Squirrel stuff

        [Option("squirrel-install")]
        public bool SquirrelInstall { get; set; }

        [Option("squirrel-updated")]
        public bool SquirrelUpdated { get; set; }

        [Option("squirrel-uninstall")]
        public bool SquirrelUninstall { get; set; }

        #endregion

        [Option("add-storage")]
        public bool OpenAddStorageDialog { get; set; }

        [Option("bad-shortcut-detected")]
        public bool BadShortcutDetected { get; set; }

        [Option("settings-page")]
        public string SettingsPageToOpen { get; set; }

        /// <summary>
        /// Without an Option or Value attribute the parser ignores this property, so only code can
        /// set it.
        /// </summary>
        public DialogViewModel PageToOpen { get; set; }
    }
}
