/*
 * Runs the command-line program through its real start-up. Main is used for argument parsing and
 * the licence gate, and each verb's Execute is called directly for its behaviour on temp folders.
 * Run captures console output and turns a CliException into its exit code and message, so every
 * call yields a code and text to assert on. The exit codes checked are 0 for success, 2 for bad
 * usage or a refused operation, 3 for a missing item or unknown account, and LicenseCheck.ExitCode
 * for the licence gate.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Cli;
using DalmeLio.Cli.Misc;
using DalmeLio.Cli.Verbs;
using DalmeLio.Core.Base;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalmeLio.Tests
{
    /// <summary>
    /// The command line as it starts (CliBootstrap: LiteDB in a temp data folder, the LocalPC
    /// plug-in from Services/), its licence gate, and each verb behind it on local folders.
    /// </summary>
    [Collection("Container")]
    public class CliTests
    {
        /// <summary>
        /// Builds the shared container once, then puts back the program's own accounts and app
        /// info, because other tests in the collection replace both providers.
        /// </summary>
        internal static void Boot()
        {
            _ = ContainerFixture.Container;
            AccountsProvider.SetProvider(ContainerFixture.ProgramAccounts);
            AppInfoProvider.Set(ContainerFixture.ProgramAppInfo);
        }

        /// <summary>
        /// Calls the verb directly, so Main's licence gate is not involved; the console is
        /// redirected and CliOutput.Json is set for this call only.
        /// </summary>
        private static async Task<(int Code, string Output)> Run(IVerb verb, bool json = false)
        {
            Boot();
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            CliOutput.Json = json;
            try
            {
                return (await verb.Execute(), output.ToString());
            }
            catch (CliException e)
            {
                return (e.ExitCode, e.Message);
            }
            finally
            {
                // Reset in finally so a failing verb cannot leave JSON mode or the redirected
                // console to the next test.
                CliOutput.Json = false;
                Console.SetOut(previous);
            }
        }

        /// <summary>
        /// Builds root/docs/a.txt (5 bytes) and root/docs/deep/report.txt (10 bytes) in a fresh
        /// temp folder; the info and size assertions below rely on these sizes.
        /// </summary>
        private static string Tree()
        {
            var root = ContainerFixture.TempFolder("cli");
            Directory.CreateDirectory(Path.Combine(root, "docs", "deep"));
            File.WriteAllText(Path.Combine(root, "docs", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(root, "docs", "deep", "report.txt"), "0123456789");
            return root;
        }

        [Fact]
        public async Task Help_works_without_a_licence_a_bad_verb_exits_2_and_every_verb_is_refused_without_one()
        {
            Boot();
            // Help for the program and for a verb returns 0 before any licence check, and an
            // unknown verb is a usage error, 2.
            Assert.Equal(0, await DalmeLio.Cli.Program.Main(new[] { "--help" }));
            Assert.Equal(0, await DalmeLio.Cli.Program.Main(new[] { "help", "copy" }));
            Assert.Equal(2, await DalmeLio.Cli.Program.Main(new[] { "frobnicate" }));
            // Real verbs reach the licence check, and with no licence present they return its exit
            // code.
            Assert.Equal(LicenseCheck.ExitCode, await DalmeLio.Cli.Program.Main(new[] { "accounts" }));
            Assert.Equal(LicenseCheck.ExitCode, await DalmeLio.Cli.Program.Main(new[] { "list", Path.GetTempPath() }));
        }

        [Fact]
        public async Task Accounts_status_list_info_search_and_size_read_a_local_folder_in_text_and_json()
        {
            var root = Tree();
            var docs = Path.Combine(root, "docs");

            var accounts = await Run(new AccountListVerb(), json: true);
            Assert.Contains(JArray.Parse(accounts.Output), a => (int)a["id"] == AccountsProvider.Instance.LocalAccount.ID);
            // The status verb reports the same data folder that AppInfoProvider holds after
            // start-up.
            Assert.Equal(AppInfoProvider.Instance.DataDir, (string)JObject.Parse((await Run(new AppStatusVerb(), json: true)).Output)["dataDir"]);

            var list = await Run(new ListVerb { Path = docs });
            Assert.Equal(0, list.Code);
            Assert.True(list.Output.IndexOf("deep") < list.Output.IndexOf("a.txt"));   // folders first
            var listed = JArray.Parse((await Run(new ListVerb { Path = docs }, json: true)).Output);
            // JSON output keeps the same order: the folder deep comes before the file a.txt.
            Assert.Equal(new[] { "deep", "a.txt" }, listed.Select(i => (string)i["name"]));

            var info = JObject.Parse((await Run(new InfoVerb { Path = Path.Combine(docs, "a.txt") }, json: true)).Output);
            Assert.Equal(5, (long)info["size"]);
            // A path that does not exist gives exit code 3.
            Assert.Equal(3, (await Run(new InfoVerb { Path = Path.Combine(docs, "missing.txt") })).Code);

            // The upper-case query still matches report.txt inside deep, so the search ignores
            // case and descends into subfolders.
            var found = JArray.Parse((await Run(new SearchVerb { Path = root, Query = "REPORT" }, json: true)).Output);
            Assert.EndsWith(Path.Combine("deep", "report.txt"), (string)found.Single()["path"]);

            var size = JObject.Parse((await Run(new SizeVerb { Path = root }, json: true)).Output);
            // 15 bytes is 5 plus 10; the two folders counted are docs and deep, not the root
            // itself.
            Assert.Equal(15, (long)size["bytes"]);
            Assert.Equal(2, (int)size["files"]);
            Assert.Equal(2, (int)size["folders"]);
        }

        [Fact]
        public async Task Mkdir_delete_copy_move_upload_and_download_change_local_folders_and_refuse_what_they_must()
        {
            var root = Tree();
            var docs = Path.Combine(root, "docs");
            var target = Path.Combine(root, "target");

            // The first mkdir creates the folder; the second, on the same path, is refused.
            Assert.Equal(0, (await Run(new NewFolderVerb { Path = target })).Code);
            Assert.True(Directory.Exists(target));
            Assert.Equal(2, (await Run(new NewFolderVerb { Path = target })).Code);                       // exists

            Assert.Equal(2, (await Run(new CopyVerb { Source = docs, Destination = target })).Code);        // a folder needs -r
            // A hidden entry is copied too, though the browser's view hides it (ShowHiddenFiles is off).
            File.WriteAllText(Path.Combine(docs, ".env"), "e");
            File.SetAttributes(Path.Combine(docs, ".env"), FileAttributes.Hidden);
            // With -r the whole docs folder is copied under target as target/docs, including the
            // hidden .env file.
            Assert.Equal(0, (await Run(new CopyVerb { Source = docs, Destination = target, Recursive = true })).Code);
            Assert.Equal("0123456789", File.ReadAllText(Path.Combine(target, "docs", "deep", "report.txt")));
            Assert.Equal("e", File.ReadAllText(Path.Combine(target, "docs", ".env")));

            // Moving a file onto an existing folder puts the file inside it and removes the
            // source.
            Assert.Equal(0, (await Run(new MoveVerb { Source = Path.Combine(docs, "a.txt"), Destination = target })).Code);
            Assert.True(File.Exists(Path.Combine(target, "a.txt")));
            Assert.False(File.Exists(Path.Combine(docs, "a.txt")));

            var up = ContainerFixture.TempFolder("cli-up");
            // Upload and download take plain local paths here, so both go through the local
            // account; the JSON reports one uploaded file.
            var uploaded = JObject.Parse((await Run(new UploadVerb { Source = Path.Combine(target, "a.txt"), Target = up }, json: true)).Output);
            Assert.Equal(1, (int)uploaded["uploaded"]);
            // The download writes a.txt back into docs, where the move had removed it.
            Assert.Equal(0, (await Run(new DownloadVerb { Source = Path.Combine(up, "a.txt"), Output = docs })).Code);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(docs, "a.txt")));

            Assert.Equal(2, (await Run(new DeleteVerb { Path = docs, Yes = true })).Code);                  // not empty, no -r
            // With -r and -y the non-empty folder is removed entirely.
            Assert.Equal(0, (await Run(new DeleteVerb { Path = docs, Recursive = true, Yes = true })).Code);
            Assert.False(Directory.Exists(docs));
        }

        [Fact]
        public async Task Storage_urls_refuse_bad_forms_and_unknown_accounts()
        {
            Boot();
            var local = AccountsProvider.Instance.LocalAccount;
            // A URL without an account id and one with a non-numeric id are usage errors (2),
            // while a well-formed id with no matching account is not found (3).
            Assert.Equal(2, Assert.Throws<CliException>(() => StorageUrl.Parse("remote:broken")).ExitCode);
            Assert.Equal(2, Assert.Throws<CliException>(() => StorageUrl.Parse("remote:x:abc/dir")).ExitCode);
            Assert.Equal(3, Assert.Throws<CliException>(() => StorageUrl.Parse("remote:x:987654/dir")).ExitCode);

            var root = Tree();
            // The form is remote:local: followed by the account id and the path, with backslashes
            // turned to slashes so a Windows path fits; the parsed account is the same instance
            // the provider holds.
            var url = StorageUrl.Parse($"remote:local:{local.ID}{root.Replace('\\', '/')}/docs");
            Assert.Same(local, url.Account);
            Assert.True((await PathResolver.Resolve(url, requireExists: true)).IsDirectory);
        }
    }
}
