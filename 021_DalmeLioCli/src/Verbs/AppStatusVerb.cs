/*
 * Implements the status verb, reporting the CLI assembly's version and file location, the core
 * assembly's version, the data directory and the loaded accounts. With --json it writes one object
 * whose account list omits IDs. Otherwise it prints labelled coloured lines followed by one line
 * per account.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Cli.Misc;

namespace DalmeLio.Cli.Verbs
{
    [Verb("status", HelpText = "Show CLI / install / accounts diagnostic info.")]
    public class AppStatusVerb : IVerb
    {
        public async Task<int> Execute()
        {
            // The executing assembly is the CLI itself, while the core version comes from the
            // assembly that defines AccountsProvider.
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var coreAsm = typeof(AccountsProvider).Assembly;

            if (CliOutput.Json)
            {
                CliOutput.WriteJson(new CliStatusJson
                {
                    CliVersion  = asm.GetName().Version?.ToString(),
                    Binary      = asm.Location,
                    CoreVersion = coreAsm.GetName().Version?.ToString(),
                    DataDir     = AppInfoProvider.Instance.DataDir,
                    Accounts    = AccountsProvider.Instance.Accounts
                                    .Select(a => new CliAccountSummaryJson
                                    {
                                        Name = a.Title,
                                        Type = a.ProviderDisplayName
                                    })
                });
                await Task.CompletedTask; return 0;
            }

            CliOutput.WriteColoredLine(CliOutput.Out, ConsoleColor.Cyan,
                $"DalmeLio CLI {asm.GetName().Version}");
            CliOutput.WriteField("  Binary:",       asm.Location,                                  17, ConsoleColor.Cyan);
            CliOutput.WriteField("  Core version:", coreAsm.GetName().Version?.ToString(),         17, ConsoleColor.Cyan);
            CliOutput.WriteField("  Data dir:",     AppInfoProvider.Instance.DataDir,              17, ConsoleColor.Cyan);
            CliOutput.WriteLine("");
            // The count in this header comes from the same Accounts collection that the loop below
            // enumerates.
            CliOutput.WriteColoredLine(CliOutput.Out, ConsoleColor.Cyan,
                $"Accounts ({AccountsProvider.Instance.Accounts.Count} loaded):");
            foreach (var a in AccountsProvider.Instance.Accounts)
                CliOutput.WriteLine($"  {a.Title} ({a.ProviderDisplayName})");

            await Task.CompletedTask;
            return 0;
        }
    }
}
