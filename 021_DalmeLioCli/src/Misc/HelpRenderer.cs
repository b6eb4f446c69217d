/*
 * Builds the help text from the VerbAttribute on each type in this assembly, skipping hidden verbs
 * and sorting by name. It then adds fixed sections for global options, path forms and exit codes.
 */
using System.Linq;
using System.Reflection;
using CommandLine;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// The full help: usage, the verbs of this assembly with their aliases, URL forms and exit codes.
    /// </summary>
    public static class HelpRenderer
    {
        public static void PrintFull()
        {
            var verbs = typeof(HelpRenderer).Assembly.GetTypes()
                .Select(t => t.GetCustomAttribute<VerbAttribute>())
                .Where(v => v != null && !v.Hidden)
                .OrderBy(v => v.Name)
                .ToList();
            // The label column is the longest label plus two spaces. For example, the labels "list
            // (ls)" (9 characters) and "copy" give a width of 11.
            var width = verbs.Max(v => Label(v).Length) + 2;

            CliOutput.WriteLine("Usage: dalmelio-cli [--json] <command> [options]");
            CliOutput.WriteLine("");
            CliOutput.WriteLine("Commands:");
            foreach (var verb in verbs)
                CliOutput.WriteLine("  " + Label(verb).PadRight(width) + verb.HelpText);
            CliOutput.WriteLine("");
            CliOutput.WriteLine("Global options:");
            // Option lines pad to width + 2 because their text already holds the two leading
            // spaces that the verb lines add separately, so both columns line up.
            CliOutput.WriteLine("  --json".PadRight(width + 2) + "Write the result as JSON.");
            CliOutput.WriteLine("  --help".PadRight(width + 2) + "Show this help; 'help <command>' or '<command> --help' shows a command's.");
            CliOutput.WriteLine("");
            CliOutput.WriteLine("Paths:");
            CliOutput.WriteLine("  C:\\folder\\file.txt                    a local path");
            CliOutput.WriteLine("  remote:<slug>:<account id>/<path>      a path on an account ('accounts' lists the ids)");
            CliOutput.WriteLine("  remote:<slug>:<account id>:id:<id>     an item by its id");
            CliOutput.WriteLine("");
            CliOutput.WriteLine("Exit codes: 0 done, 1 error, 2 bad arguments or refused, 3 not found, 4 no licence, 5 transfer failed, 6 cancelled.");
        }

        private static string Label(VerbAttribute verb)
        {
            // A verb with aliases shows them in brackets; for example, the name "list" with the
            // alias "ls" gives "list (ls)".
            return verb.Aliases != null && verb.Aliases.Length > 0 ? $"{verb.Name} ({string.Join(", ", verb.Aliases)})" : verb.Name;
        }
    }
}
