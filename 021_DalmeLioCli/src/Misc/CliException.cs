using System;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// A failure the CLI reports with its own exit code (2 bad arguments or refusal, 3 not found,
    /// 4 no licence for the command line, 5 failed transfer, 6 cancelled).
    /// </summary>
    public class CliException : Exception
    {
        public CliException(int exitCode, string message) : base(message)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; }
    }
}
