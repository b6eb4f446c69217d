/*
 * Turns a browse request into an escaped key/value argument string and parses such strings back
 * into a lookup. BuildBrowseArguments picks one command and passes its values to FormatVerb, and
 * ParseToLookup undoes FormatVerb's escaping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalmeLio.Models.CommandLineVerbs;

public static class CommandLineBuilder
{
    /// <summary>
    /// Cases are tested in order and the first match wins, so an existing local file or folder
    /// takes precedence over every other field. Returns null when no case applies.
    /// </summary>
    public static string BuildBrowseArguments(BrowseVerb verb)
    {
        if (verb.LocalPathIsFile() || verb.LocalPathIsDirectory())
        {
            return FormatVerb(UrlOpenProtocol.Commands.UrlOpen, new[] { Path.GetFullPath(verb.LocalPath) });
        }
        else if (verb.HasShellItem())
        {
            return FormatVerb(UrlOpenProtocol.Commands.LogFileOpen, new[] { verb.LocalPath });
        }
        else if (verb.CreateDocumentDirectoryExists())
        {
            return FormatVerb(UrlOpenProtocol.Commands.DocumentOpen, new[] { Path.GetFullPath(verb.CreateDocumentAt) });
        }
        else if (!string.IsNullOrEmpty(verb.FolderId))
        {
            // Folder browsing emits two pairs joined by PayloadSeparator: the folder command, then
            // the account command.
            return FormatVerb(UrlOpenProtocol.Commands.FolderBrowse, new[] { verb.FolderId }) + UrlOpenProtocol.PayloadSeparator + FormatVerb(UrlOpenProtocol.Commands.Account, new[] { verb.AccountId });
        }
        else if (verb.OpenAddStorageDialog)
        {
            return FormatVerb(UrlOpenProtocol.Commands.Open, new[] { UrlOpenProtocol.Actions.AddStorage });
        }
        else if (!string.IsNullOrEmpty(verb.SettingsPageToOpen))
        {
            return FormatVerb(UrlOpenProtocol.Commands.Settings, new[] { verb.SettingsPageToOpen });
        }

        return null;
    }

    public static string FormatVerb(string key, string[] values)
    {
        return FormatVerb(key, (IEnumerable<string>) values);
    }

    /// <summary>
    /// Each value becomes key, ValueSeparator and the data-escaped value, and the pairs are joined
    /// with PayloadSeparator. An empty sequence yields an empty string, and a null value makes
    /// Uri.EscapeDataString throw.
    /// </summary>
    public static string FormatVerb(string key, IEnumerable<string> values)
    {
        return string.Join(UrlOpenProtocol.PayloadSeparator, values.Select(value => $"{key}{UrlOpenProtocol.ValueSeparator}{Uri.EscapeDataString(value)}"));
    }

    /// <summary>
    /// Null input gives an empty lookup. Lines are split on '\n' and then only at the first
    /// ValueSeparator. Lines without a separator are dropped, and a repeated key collects all of
    /// its unescaped values.
    /// </summary>
    public static ILookup<string, string> ParseToLookup(string message)
    {
        return (message ?? string.Empty)
            .Split(new[] { '\n' })
            .Select(part => part.Split(new[] { UrlOpenProtocol.ValueSeparator }, 2))
            .Where(part => part.Length == 2)
            .ToLookup(part => part[0], part => Uri.UnescapeDataString(part[1]));
    }
}
