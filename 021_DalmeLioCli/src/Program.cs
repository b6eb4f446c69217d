using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using CommandLine.Text;
using DalmeLio.Cli.Misc;
using DalmeLio.Cli.Verbs;

namespace DalmeLio.Cli
{
    /// <summary>
    /// Entry point: parses one verb, runs it, and maps failures to exit codes (0 ok, 2 usage,
    /// CliException codes, 1 otherwise).
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Ctrl-C → cooperative cancel. Must register BEFORE Parser.ParseArguments
            // so that even argument-parse hangs listen for the signal.
            CliCancellation.Install();

            // Removed before the empty-args check, so "dalmelio-cli --json" alone prints full help.
            args = ExtractJsonFlag(args);

            // Help is printed before bootstrap and licensing, so it works on a broken install or
            // without a licence.
            if (args.Length == 0 || (args.Length == 1 && IsHelpToken(args[0])))
            {
                HelpRenderer.PrintFull();
                return 0;
            }

            try
            {
                CliBootstrap.Initialize();
                // A null HelpWriter stops the parser printing on its own; HandleParseErrors
                // decides what is written.
                var parser = new Parser(with => { with.HelpWriter = null; });
                var parserResult = parser.ParseArguments<
                    ListVerb, InfoVerb, SearchVerb, SizeVerb,
                    NewFolderVerb, DeleteVerb,
                    CopyVerb, MoveVerb,
                    UploadVerb, DownloadVerb,
                    AccountListVerb, AppStatusVerb>(args);

                return await parserResult.MapResult(
                    (IVerb v) =>
                    {
                        // Runs after bootstrap because licence state depends on the initialized
                        // services, and before any verb runs; help and usage errors need no licence.
                        LicenseCheck.EnsureProOrMax();   // CLI = Pro+ feature
                        return v.Execute();
                    },
                    errs => HandleParseErrors(parserResult, errs, args)
                );
            }
            catch (CliException ce)
            {
                CliOutput.Error(ce.Message);
                return ce.ExitCode;
            }
            catch (Exception ex)
            {
                CliOutput.Error(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Only the word "help" is case-insensitive; the flag forms must match exactly.
        /// </summary>
        private static bool IsHelpToken(string a) =>
            a == "--help" || a == "-h" || a == "/?" || a.Equals("help", StringComparison.OrdinalIgnoreCase);

        private static Task<int> HandleParseErrors(
            ParserResult<object> result, IEnumerable<Error> errors, string[] args)
        {
            var errs = errors.ToList();
            // Help and version requests surface as parse errors but are treated as success with
            // exit code 0.
            var isHelp = errs.Any(e => e.Tag == ErrorType.HelpRequestedError
                                    || e.Tag == ErrorType.HelpVerbRequestedError
                                    || e.Tag == ErrorType.VersionRequestedError);
            if (isHelp)
            {
                CliOutput.WriteLine(HelpText.AutoBuild(result).ToString());
                return Task.FromResult(0);
            }

            var sb = SentenceBuilder.Create();
            foreach (var e in errs)
            {
                var msg = sb.FormatError(e);
                if (!string.IsNullOrWhiteSpace(msg)) CliOutput.Error(msg);
            }
            // Guesses the verb as the first token not starting with "-"; with none, the hint
            // points at global help.
            var verb  = args.FirstOrDefault(a => !a.StartsWith("-", StringComparison.Ordinal));
            CliOutput.Hint(string.IsNullOrEmpty(verb)
                ? "Run 'dalmelio-cli --help' to see available commands."
                : $"Run 'dalmelio-cli {verb} --help' for usage.");
            return Task.FromResult(2);
        }

        /// <summary>
        /// Strips the global `--json` switch from anywhere in argv and returns
        /// the remaining arguments. Setting CliOutput.Json before verbs run
        /// keeps their emission code branch-free.
        /// </summary>
        private static string[] ExtractJsonFlag(string[] args)
        {
            var result = new List<string>(args.Length);
            foreach (var a in args)
            {
                // Matches anywhere in argv and case-insensitively, so a value equal to "--json" is
                // consumed too.
                if (string.Equals(a, "--json", StringComparison.OrdinalIgnoreCase))
                {
                    CliOutput.Json = true;
                    continue;
                }
                result.Add(a);
            }
            return result.ToArray();
        }
    }
}
