/*
 * Implements the info verb, resolving one storage URL to an existing entry and showing its path,
 * name, type, size, timestamps, MIME type, extension and owning account. JSON output uses null for
 * size, MIME type and extension on folders. Text output prints labelled fields, shows a dash for a
 * folder's size, and skips MIME type and extension for folders.
 */
using System;
using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Cli.Misc;

namespace DalmeLio.Cli.Verbs
{
    [Verb("info", HelpText = "Show metadata for one file or folder.")]
    public class InfoVerb : IVerb
    {
        [Value(0, MetaName = "path", Required = true,
            HelpText = "Storage URL of a file or folder.")]
        public string Path { get; set; }

        public async Task<int> Execute()
        {
            var url = StorageUrl.Parse(Path);
            var entry = await PathResolver.Resolve(url, requireExists: true);

            if (CliOutput.Json)
            {
                // Size is cast to a nullable long so that folders get null instead of a size.
                CliOutput.WriteJson(new CliInfoJson
                {
                    Path        = url.ToString(),
                    Name        = entry.Name,
                    IsDirectory = entry.IsDirectory,
                    Size        = entry.IsDirectory ? (long?)null : entry.Size,
                    Modified    = entry.LastModification,
                    Created     = entry.CreatedTime,
                    Mime        = entry.IsDirectory ? null : entry.MimeType,
                    Extension   = entry.IsDirectory ? null : entry.Extension,
                    Account     = new CliAccountSummaryJson
                    {
                        Name = url.Account.Title,
                        Type = url.Account.ProviderDisplayName
                    }
                });
                return 0;
            }

            var c = ConsoleColor.Cyan;
            CliOutput.WriteField("Path:",      url.ToString(), 12, c);
            CliOutput.WriteField("Name:",      entry.Name, 12, c);
            CliOutput.WriteField("Type:",      entry.IsDirectory ? "folder" : "file", 12, c);
            // File sizes show both the formatted size and the exact byte count with the current
            // culture's digit grouping, e.g. 1234567 becomes "1,234,567 bytes" in an English
            // culture.
            CliOutput.WriteField("Size:",      entry.IsDirectory ? "—" : $"{Format.Size(entry.Size)} ({entry.Size:N0} bytes)", 12, c);
            CliOutput.WriteField("Modified:",  Format.Date(entry.LastModification), 12, c);
            CliOutput.WriteField("Created:",   Format.Date(entry.CreatedTime), 12, c);
            if (!entry.IsDirectory)
            {
                CliOutput.WriteField("MIME:",      entry.MimeType, 12, c);
                CliOutput.WriteField("Extension:", entry.Extension, 12, c);
            }
            // The account shown comes from the parsed URL rather than from the resolved entry.
            CliOutput.WriteField("Account:",   $"{url.Account.Title} ({url.Account.ProviderDisplayName})", 12, c);
            return 0;
        }
    }
}
