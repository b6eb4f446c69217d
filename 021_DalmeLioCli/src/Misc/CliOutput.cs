/*
 * Routes all CLI output through Console: results go to Out, and errors and hints go to Err. The
 * Json flag changes only Error, which then writes {"error":...} instead of a red "error: " line.
 * The coloured writers set Console.ForegroundColor around the write and restore it afterwards.
 * They skip colour when the target stream is redirected, so piped output carries no colour
 * changes.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// All CLI output: results to stdout (text or, with --json, one JSON document), errors and
    /// hints to stderr. Colours only when the stream is a terminal.
    /// </summary>
    public static class CliOutput
    {
        /// <summary>
        /// Camel-case names and indented layout apply to WriteJson only. Error's JSON uses the
        /// default settings, so it stays on one line.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.Indented
        };

        public static bool Json { get; set; }

        public static TextWriter Out => Console.Out;

        public static TextWriter Err => Console.Error;

        public static void Write(string text) => Out.Write(text);

        public static void WriteLine(string text) => Out.WriteLine(text);

        public static void WriteJson(object value) => Out.WriteLine(JsonConvert.SerializeObject(value, JsonSettings));

        public static void Error(string message)
        {
            if (Json)
                Err.WriteLine(JsonConvert.SerializeObject(new { error = message }));
            else
                WriteColoredLine(Err, ConsoleColor.Red, "error: " + message);
        }

        public static void Hint(string message) => WriteColoredLine(Err, ConsoleColor.DarkGray, message);

        public static void Success(string message) => WriteColoredLine(Out, ConsoleColor.Green, message);

        public static void WriteColoredLine(TextWriter writer, ConsoleColor color, string text)
        {
            // The writer is compared by reference with Console.Error to choose which redirection
            // to check; any other writer is checked as stdout.
            var redirected = writer == Err ? Console.IsErrorRedirected : Console.IsOutputRedirected;
            if (redirected)
            {
                writer.WriteLine(text);
                return;
            }
            // The previous colour is restored after the line, so later plain writes are not
            // tinted.
            var previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            writer.WriteLine(text);
            Console.ForegroundColor = previous;
        }

        /// <summary>
        /// A label padded to width, coloured, then the value.
        /// </summary>
        public static void WriteField(string label, string value, int width, ConsoleColor labelColor)
        {
            // Only stdout's redirection is checked, since the field always goes to Out. For
            // example, the label "Name:" with width 8 becomes "Name:   ", followed by the value.
            if (Console.IsOutputRedirected)
            {
                Out.WriteLine(label.PadRight(width) + value);
                return;
            }
            var previous = Console.ForegroundColor;
            Console.ForegroundColor = labelColor;
            Out.Write(label.PadRight(width));
            Console.ForegroundColor = previous;
            Out.WriteLine(value);
        }
    }
}
