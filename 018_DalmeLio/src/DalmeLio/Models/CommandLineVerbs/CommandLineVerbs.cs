/*
 * Declares the command-line verbs that the CommandLine parser binds arguments onto. "browse" is
 * the default verb and carries the positional path and all the options, while "kill" and "notes"
 * add no members of their own beyond LaunchVerb.
 */
using CommandLine;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.CommandLineVerbs
{
	/// <summary>
	/// The true argument makes browse the default verb, so arguments given without a verb name are
	/// parsed into this class; Hidden keeps it out of the help verb list.
	/// </summary>
	[Verb("browse", true, Hidden = true, HelpText = "Opens app for browsing")]
	public class BrowseVerb : LaunchVerb
	{
		public BrowseVerb() : base() {
		}
		/// <summary>
		/// Bound from the first positional argument rather than a named option.
		/// </summary>
		[Value(0)]
		public string LocalPath { get; set; }
		[Option("create-document", HelpText = "Create Document")]
		public string CreateDocumentAt { get; set; }
		[Option("folder-id", HelpText = "Folder ID (shortcut mode)")]
		public string FolderId { get; set; }
		[Option("account-id", HelpText = "Account ID  (shortcut mode)")]
		public string AccountId { get; set; }
		[Option("minimized")]
		public bool StartMinimized { get; set; }
		[Option("test-mode", Hidden = true)]
		public bool TestMode { get; set; }
		[Option("simulate-first-launch", Hidden = true)]
		public bool SimulateFirstLaunch { get; set; }
		[Option("squirrel-install")]
		public bool SquirrelInstall { get; set; }
		[Option("squirrel-updated")]
		public bool SquirrelUpdated { get; set; }
		[Option("squirrel-uninstall")]
		public bool SquirrelUninstall { get; set; }
		[Option("add-storage")]
		public bool OpenAddStorageDialog { get; set; }
		[Option("bad-shortcut-detected")]
		public bool BadShortcutDetected { get; set; }
		[Option("settings-page")]
		public string SettingsPageToOpen { get; set; }
		/// <summary>
		/// Has no Option or Value attribute, so the parser never fills it from arguments and it can
		/// only be set in code.
		/// </summary>
		public NeatView.ViewModels.DialogViewModel PageToOpen { get; set; }
	}

	[Verb("kill", false, Hidden = true, HelpText = "Kill all instances of DalmeLio")]
	public class KillVerb : LaunchVerb
	{
		public KillVerb() : base() {
		}
	}

	[Verb("notes", false, Hidden = true, HelpText = "Open notes")]
	public class NotesVerb : LaunchVerb
	{
		public NotesVerb() : base() {
		}
	}
}
