/*
 * Implements note tools that each return a result object wrapped by McpEnvelope.Ok, with every
 * JSON key and most message text taken from StringTable lookups. Reads load the whole note list
 * through GetDatabase and then filter, sort or page it in memory; single-note tools locate their
 * note with LoadNoteAsync, which throws a CodedException for a blank or unknown id. The three
 * content writers (AppendToNote, GetNoteContent, AttachFile) share one order: load the stored
 * text, build a block array, wrap it in a one-key object, persist it with UpdateNoteAsync, then
 * call SyncOpenPadsAsync and report its result. Helpers at the end clip long fields, cut search
 * snippets and locate or open notes pages in the tab UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Misc;
using DalmeLio.Models.Notes;
using DalmeLio.ViewModels.Notes;
using Mcp.Bridge;
using NeatView.Controls.TabsControl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Note operations for agent tools: list, search, read, append, rewrite, star and
/// attach images to notes. Every write is persisted and pushed to open notes pads.
/// </summary>
internal static partial class NoteService
{
    /// <summary>Longest name or category returned unclipped in a summary.</summary>
    private const int MaxFieldLength = 200;

    /// <summary>
    /// Lists notes, optionally narrowed to a category and to starred notes, newest
    /// first, one page at a time.
    /// </summary>
    public static async Task<JObject> ListNotes(string category, bool starredOnly, int count, int offset)
    {
        // The full list is loaded once and used three ways: filtered for the page, counted for the
        // total, and scanned for the category list.
        var all = await LoadAllNotesAsync();
        // The category test is case-insensitive, and a null or empty category disables it; the
        // result is sorted newest-created first before paging.
        var filtered = all
            .Where(n => string.IsNullOrEmpty(category) || string.Equals(n.Category, category, StringComparison.OrdinalIgnoreCase))
            .Where(n => !starredOnly || n.IsStarred)
            .OrderByDescending(n => n.Created)
            .ToList();

        // Page size defaults to 50 when count is zero or negative and is capped at 200, so count
        // 500 gives 200; a negative offset becomes 0.
        int max = count <= 0 ? 50 : Math.Min(count, 200);
        int skip = offset <= 0 ? 0 : offset;
        // An offset past the end gives an empty page, not an error.
        var page = filtered.Skip(skip).Take(max).ToList();

        var arr = new JArray();
        foreach (var r in page)
            arr.Add(SummariseNote(r));

        // Besides the page, the result reports its size, the offset used, the filtered count, the
        // unfiltered count, and every distinct non-empty category across all notes (not just the
        // filtered ones), de-duplicated and sorted case-insensitively.
        var env = new JObject
        {
            [StringTable.Lookup(-1905544489)] = StringTable.Lookup(-1905525579),
            [StringTable.Lookup(-1905525579)] = arr,
            [StringTable.Lookup(-1905535976)] = arr.Count,
            [StringTable.Lookup(-1905544474)] = skip,
            [StringTable.Lookup(-1905544459)] = filtered.Count,
            [StringTable.Lookup(-1905542967)] = all.Count,
            [StringTable.Lookup(-1905544574)] = new JArray(all
                .Select(n => n.Category)
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
                .Cast<object>()
                .ToArray()),
            [StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905544555),
        };

        // Example: 120 filtered notes, offset 50 and a page of 50 leave 20, so the more flag is
        // set, the next offset is 100 and the message is rebuilt with those numbers. When the page
        // reaches the end, this is zero or negative and the flag is false.
        int leftInList = filtered.Count - (skip + arr.Count);
        if (leftInList > 0)
        {
            env[StringTable.Lookup(-1905544622)] = true;
            env[StringTable.Lookup(-1905544608)] = skip + arr.Count;
            env[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905544589) + arr.Count.ToString()
                + StringTable.Lookup(-1905544704) + filtered.Count.ToString()
                + StringTable.Lookup(-1905544691) + leftInList.ToString()
                + StringTable.Lookup(-1905544664) + (skip + arr.Count).ToString()
                + StringTable.Lookup(-1905544242);
        }
        else
        {
            env[StringTable.Lookup(-1905544622)] = false;
        }
        return McpEnvelope.Ok(env);
    }

    /// <summary>
    /// Returns a note's content converted to the requested format, capped at
    /// <paramref name="maxChars"/> (at most 60000) characters.
    /// </summary>
    public static async Task<JObject> ReadNote(string noteId, string label, int maxChars)
    {
        // LoadNoteAsync throws before any content is read when the id is blank or matches no note.
        var note = await LoadNoteAsync(noteId);
        var info = await LoadNoteContentAsync(note);
        // A null conversion result becomes an empty string, so length and substring below never
        // see null.
        var content = MarkdownJsonConverter.ConvertFromFormat(info.Text, label) ?? string.Empty;
        // Zero or negative maxChars means the 60000 default; larger values are capped there too.
        int cap = maxChars <= 0 ? 60000 : Math.Min(maxChars, 60000);

        var result = new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905542222)] = note.Category,
            [StringTable.Lookup(-1905554208)] = note.IsStarred,
        };
        // The update time is converted to UTC before formatting with a format string from the
        // table.
        result[StringTable.Lookup(-1905554194)] = note.Updated.ToUniversalTime().ToString(StringTable.Lookup(-1905554180));
        // When no label is given, the label field shows a default from the table rather than
        // empty.
        result[StringTable.Lookup(-1905554279)] = string.IsNullOrEmpty(label) ? StringTable.Lookup(-1905554268) : label;
        // The length reported is the full converted length, taken before any capping.
        result[StringTable.Lookup(-1905554251)] = content.Length;
        result[StringTable.Lookup(-1905554367)] = info.IsPartial;

        // The hint exists only when the loaded content is flagged partial; it is appended to the
        // truncation message or used alone as the message.
        string partialHint = info.IsPartial ? StringTable.Lookup(-1905554342) : null;
        // Example: 70000 converted characters and maxChars 0 give cap 60000, so the first 60000
        // are returned with the truncated flag set.
        if (content.Length > cap)
        {
            result[StringTable.Lookup(-1905553981)] = content.Substring(0, cap);
            result[StringTable.Lookup(-1905553967)] = true;
            result[StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905553951) + cap.ToString()
                + StringTable.Lookup(-1905544704) + content.Length.ToString()
                + StringTable.Lookup(-1905553928)
                + (partialHint == null ? string.Empty : StringTable.Lookup(-1905538068) + partialHint);
        }
        else
        {
            result[StringTable.Lookup(-1905553981)] = content;
            result[StringTable.Lookup(-1905535710)] = partialHint;
        }
        return McpEnvelope.Ok(result);
    }

    /// <summary>
    /// Case-insensitive substring search across note content, name and category,
    /// newest notes first, up to <paramref name="maxResults"/> hits (default 25, max 100).
    /// </summary>
    public static async Task<JObject> SearchNotes(string query, int maxResults)
    {
        // A null, empty or whitespace-only query is rejected before any notes are loaded.
        if (string.IsNullOrWhiteSpace(query))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905554124));

        var notes = await LoadAllNotesAsync();
        // Hit limit: 25 when maxResults is zero or negative, at most 100.
        int perTake = maxResults <= 0 ? 25 : Math.Min(maxResults, 100);

        var hits = new JArray();
        // Notes are walked newest-updated first, and the loop stops as soon as the limit is
        // reached, so older matches are never examined.
        foreach (var nt in notes.OrderByDescending(n => n.Updated))
        {
            if (hits.Count >= perTake)
                break;

            // Each note's content is converted with the same format lookup used for lengths
            // elsewhere before being searched.
            var content = MarkdownJsonConverter.ConvertFromFormat(nt.Content, StringTable.Lookup(-1905538406)) ?? string.Empty;

            // Where the match landed — content, name, or category.
            int cIdx = content.IndexOf(query, StringComparison.OrdinalIgnoreCase);
            bool inName     = (nt.Name ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
            bool inCategory = (nt.Category ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
            // A note with no match in any of the three fields is skipped.
            if (cIdx < 0 && !inName && !inCategory) continue;

            var hit = SummariseNote(nt);
            // The match field reports content when it matched there, otherwise name, otherwise
            // category; a snippet is attached only for content matches, around the first
            // occurrence.
            hit[StringTable.Lookup(-1905553706)] = cIdx >= 0
                ? StringTable.Lookup(-1905553981)
                : (inName ? StringTable.Lookup(-1905547424) : StringTable.Lookup(-1905542222));
            if (cIdx >= 0)
                hit[StringTable.Lookup(-1905553690)] = SearchSnippet(content, cIdx, query.Length);
            hits.Add(hit);
        }

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905553676)] = query,
            [StringTable.Lookup(-1905553792)] = hits,
            [StringTable.Lookup(-1905535976)] = hits.Count,
        });
    }

    /// <summary>
    /// Appends markdown to the end of a note, persists it and refreshes open pads.
    /// </summary>
    public static async Task<JObject> AppendToNote(string noteId, string content)
    {
        // Null or empty content is rejected; whitespace-only content is accepted.
        if (string.IsNullOrEmpty(content))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905542655));

        var note = await LoadNoteAsync(noteId);
        var info = await LoadNoteContentAsync(note);
        // The stored text is parsed as a block array and the converted markdown blocks are added
        // after the existing ones.
        var blocks = MarkdownJsonConverter.TryParseJsonArray(info.Text);
        // The old length is measured before the new blocks are added so the result can report
        // before and after sizes.
        int oldLen = (MarkdownJsonConverter.ConvertFromFormat(info.Text, StringTable.Lookup(-1905538406)) ?? string.Empty).Length;

        foreach (var block in MarkdownJsonConverter.MarkdownToJson(content))
            blocks.Add(block);

        // The blocks are wrapped in a single-key object and serialised without indentation; this
        // string is both persisted and sent to open pads.
        var json = new JObject { [StringTable.Lookup(-1905539657)] = blocks }.ToString(Formatting.None);
        // The note is saved before pads are synced, so a sync that reports false still leaves the
        // change stored.
        await UpdateNoteAsync(note.Id, json);
        bool synced = await SyncOpenPadsAsync(note.Id, json);

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905542621)] = true,
            [StringTable.Lookup(-1905542608)] = oldLen,
            [StringTable.Lookup(-1905542206)] = (MarkdownJsonConverter.ConvertFromFormat(json, StringTable.Lookup(-1905538406)) ?? string.Empty).Length,
            [StringTable.Lookup(-1905542187)] = info.IsTruncated,
            [StringTable.Lookup(-1905542167)] = info.IsPartial,
            [StringTable.Lookup(-1905542269)] = synced,
        });
    }

    /// <summary>
    /// Replaces a note's content with <paramref name="source"/>, read as markdown,
    /// plain text or block JSON depending on <paramref name="mode"/>.
    /// </summary>
    public static async Task<JObject> GetNoteContent(string noteId, string source, string mode)
    {
        // Only null is rejected, so an empty source is allowed and replaces the content with
        // whatever that source converts to.
        if (source == null)
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905553485));

        var note = await LoadNoteAsync(noteId);
        var info = await LoadNoteContentAsync(note);
        int oldLen = (MarkdownJsonConverter.ConvertFromFormat(info.Text, StringTable.Lookup(-1905538406)) ?? string.Empty).Length;

        // Markdown parsing is the default; a mode matching either table entry, case-insensitively,
        // replaces it with plain-text or block-array parsing. Any other mode, including null,
        // stays with markdown.
        var blocks = MarkdownJsonConverter.MarkdownToJson(source);
        if (string.Equals(mode, StringTable.Lookup(-1905538406), StringComparison.OrdinalIgnoreCase))
            blocks = MarkdownJsonConverter.TextToJsonArray(source);
        else if (string.Equals(mode, StringTable.Lookup(-1905538418), StringComparison.OrdinalIgnoreCase))
            blocks = MarkdownJsonConverter.TryParseJsonArray(source);

        var json = new JObject { [StringTable.Lookup(-1905539657)] = blocks }.ToString(Formatting.None);
        await UpdateNoteAsync(note.Id, json);
        bool synced = await SyncOpenPadsAsync(note.Id, json);

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905553545)] = true,
            [StringTable.Lookup(-1905542608)] = oldLen,
            [StringTable.Lookup(-1905542206)] = (MarkdownJsonConverter.ConvertFromFormat(json, StringTable.Lookup(-1905538406)) ?? string.Empty).Length,
            [StringTable.Lookup(-1905542187)] = info.IsTruncated,
            [StringTable.Lookup(-1905542167)] = info.IsPartial,
            [StringTable.Lookup(-1905542269)] = synced,
            [StringTable.Lookup(-1905535710)] = oldLen > 0 ? StringTable.Lookup(-1905553660) : null,
        });
    }

    /// <summary>
    /// Flips the starred flag on a note and returns the new state.
    /// </summary>
    public static async Task<JObject> ToggleNoteStar(string noteId)
    {
        var note = await LoadNoteAsync(noteId);
        // The note is loaded again after toggling so the reported state comes from storage rather
        // than from negating the earlier value.
        await GetDatabase().ToggleStar(note.Id);
        var updated = await LoadNoteAsync(noteId);

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905554208)] = updated.IsStarred,
        });
    }

    /// <summary>
    /// Embeds an image file (up to 10 MB) at the end of a note as a data URI,
    /// optionally followed by a line of text.
    /// </summary>
    public static async Task<JObject> AttachFile(string noteId, string filePath, string suffix)
    {
        // The note is resolved first, so an unknown id is reported before any problem with the
        // file path.
        var note = await LoadNoteAsync(noteId);

        if (string.IsNullOrWhiteSpace(filePath))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905543315));
        // Whitespace and then surrounding double quotes are stripped, so a quoted pasted path is
        // accepted.
        filePath = filePath.Trim().Trim('"');
        // Relative paths are refused; the path must be rooted before existence is checked.
        if (!Path.IsPathRooted(filePath))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905543406) + filePath + StringTable.Lookup(-1905547971));
        if (!File.Exists(filePath))
            throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905544966) + filePath + StringTable.Lookup(-1905547971));

        // The extension decides the MIME type; an unlisted extension is refused before the file is
        // read.
        var mimeType = GetImageMimeType(Path.GetExtension(filePath));
        if (mimeType == null)
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905525114) + Path.GetExtension(filePath) + StringTable.Lookup(-1905545073));

        var fileInfo = new FileInfo(filePath);
        // 10485760 bytes is 10 × 1048576; the message gives the size in whole megabytes by integer
        // division, so 15000000 bytes reads as 14.
        if (fileInfo.Length > 10485760L)
            throw new CodedException(StringTable.Lookup(-1905545114), StringTable.Lookup(-1905525114) + filePath
                + StringTable.Lookup(-1905546262) + (fileInfo.Length / 1048576L).ToString()
                + StringTable.Lookup(-1905545098) + 10L.ToString() + StringTable.Lookup(-1905545199));

        var bytes = File.ReadAllBytes(filePath);
        // The whole file is read into memory and base64-encoded, which grows it by about a third:
        // a 3 MB image becomes roughly 4 MB of text in the note.
        var dataUri = StringTable.Lookup(-1905539849) + mimeType + StringTable.Lookup(-1905544735) + Convert.ToBase64String(bytes);

        var info = await LoadNoteContentAsync(note);
        // The image block goes after all existing blocks, followed by a block holding fixed table
        // text.
        var blocks = MarkdownJsonConverter.TryParseJsonArray(info.Text);
        blocks.Add(new JObject
        {
            [StringTable.Lookup(-1905538393)] = new JObject { [StringTable.Lookup(-1905538216)] = dataUri },
        });
        blocks.Add(new JObject { [StringTable.Lookup(-1905538393)] = StringTable.Lookup(-1905525274) });
        // The optional suffix gets a block of its own, with trailing newlines removed and the same
        // fixed text appended.
        if (!string.IsNullOrWhiteSpace(suffix))
            blocks.Add(new JObject { [StringTable.Lookup(-1905538393)] = suffix.TrimEnd('\n') + StringTable.Lookup(-1905525274) });

        var json = new JObject { [StringTable.Lookup(-1905539657)] = blocks }.ToString(Formatting.None);
        await UpdateNoteAsync(note.Id, json);
        bool synced = await SyncOpenPadsAsync(note.Id, json);

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905544722)] = true,
            [StringTable.Lookup(-1905536609)] = filePath,
            [StringTable.Lookup(-1905543562)] = bytes.Length,
            [StringTable.Lookup(-1905544705)] = dataUri.Length,
            [StringTable.Lookup(-1905542187)] = info.IsTruncated,
            [StringTable.Lookup(-1905542269)] = synced,
            [StringTable.Lookup(-1905535710)] = StringTable.Lookup(-1905544815),
        });
    }

    /// <summary>Maps an image file extension to its MIME type, or null when unsupported.</summary>
    private static string GetImageMimeType(string extension)
    {
        // Matching is case-insensitive because the extension is lowered first; a null extension
        // becomes empty, matches nothing and yields null.
        var ext = (extension ?? string.Empty).ToLowerInvariant();
        if (ext == StringTable.Lookup(-1905555243)) return StringTable.Lookup(-1905555294);
        // This branch accepts two extensions for one MIME type.
        if (ext == StringTable.Lookup(-1905555234) || ext == StringTable.Lookup(-1905555318)) return StringTable.Lookup(-1905555278);
        if (ext == StringTable.Lookup(-1905555221)) return StringTable.Lookup(-1905555387);
        if (ext == StringTable.Lookup(-1905555212)) return StringTable.Lookup(-1905555356);
        if (ext == StringTable.Lookup(-1905555327)) return StringTable.Lookup(-1905555340);
        if (ext == StringTable.Lookup(-1905555306)) return StringTable.Lookup(-1905555371);
        return null;
    }

    /// <summary>
    /// Builds the export file path: a rooted folder plus a file name made safe from
    /// the note name, or the given path itself when it already names the file.
    /// </summary>
    private static string ResolveExportPath(string folder, string name)
    {
        // Whitespace and surrounding quotes are stripped before the rooted check, as in
        // AttachFile.
        folder = folder.Trim().Trim('"');
        if (!Path.IsPathRooted(folder))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905555448) + folder + StringTable.Lookup(-1905547971));
        // A folder that already ends with the export extension is treated as the complete target
        // path and returned unchanged.
        if (folder.EndsWith(StringTable.Lookup(-1905531377), StringComparison.OrdinalIgnoreCase))
            return folder;

        // Splitting on invalid file-name characters and joining with a table separator replaces
        // each invalid character with that separator; a null name falls back to a table value.
        var safeName = string.Join(StringTable.Lookup(-1905555407), (name ?? StringTable.Lookup(-1905535710)).Split(Path.GetInvalidFileNameChars()));
        return Path.Combine(folder, safeName + StringTable.Lookup(-1905531377));
    }

    /// <summary>
    /// Waits up to four seconds for a file to appear with content; returns its size,
    /// or 0 when it never does.
    /// </summary>
    private static async Task<long> WaitForFileSizeAsync(string path)
    {
        // Forty tries with 100 ms pauses give about four seconds before returning 0.
        for (int attempt = 0; attempt < 40; attempt++)
        {
            try
            {
                var info = new FileInfo(path);
                // An empty file counts as not ready, so the loop keeps waiting until content
                // appears.
                if (info.Exists && info.Length > 0L)
                    return info.Length;
            }
            catch (Exception)
            {
            }
            // Errors while inspecting the file are swallowed and treated like a missing file, and
            // the next try follows the pause.
            await Task.Delay(100);
        }
        return 0L;
    }

    private static async Task<List<NoteItem>> LoadAllNotesAsync()
    {
        // A null list from the database becomes empty, so callers can filter and count without
        // null checks.
        return await GetDatabase().GetAll() ?? new List<NoteItem>();
    }

    private static async Task<NoteItem> LoadNoteAsync(string noteId)
    {
        if (string.IsNullOrWhiteSpace(noteId))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905543187));

        var notes = await LoadAllNotesAsync();
        // The id comparison is exact and ordinal; the whole list is loaded on each lookup.
        var note = notes.FirstOrDefault(n => n.Id == noteId);
        if (note == null)
            throw new CodedException(StringTable.Lookup(-1905537963), StringTable.Lookup(-1905543263) + noteId + StringTable.Lookup(-1905543239));
        return note;
    }

    private static Task UpdateNoteAsync(string noteId, string content)
    {
        return GetDatabase().Update(noteId, content);
    }

    /// <summary>Short summary of a note; long names and categories are clipped.</summary>
    private static JObject SummariseNote(NoteItem source)
    {
        var result = new JObject
        {
            [StringTable.Lookup(-1905548829)] = source.Id,
            [StringTable.Lookup(-1905547424)] = ClipField(source.Name),
            [StringTable.Lookup(-1905542222)] = ClipField(source.Category),
            [StringTable.Lookup(-1905554208)] = source.IsStarred,
        };
        // Created and updated times are both converted to UTC and formatted with the same table
        // format string used in ReadNote.
        result[StringTable.Lookup(-1905542278)] = source.Created.ToUniversalTime().ToString(StringTable.Lookup(-1905554180));
        result[StringTable.Lookup(-1905554194)] = source.Updated.ToUniversalTime().ToString(StringTable.Lookup(-1905554180));
        // A single flag marks that the name, the category or both were clipped.
        if (IsFieldTooLong(source.Name) || IsFieldTooLong(source.Category))
            result[StringTable.Lookup(-1905555399)] = true;
        return result;
    }

    private static bool IsFieldTooLong(string value)
    {
        // Null is never too long, and exactly 200 characters is still allowed.
        return value != null && value.Length > MaxFieldLength;
    }

    private static string ClipField(string value)
    {
        if (!IsFieldTooLong(value))
            return value;
        // Example: a 250-character name becomes its first 200 characters plus a marker from the
        // table.
        return value.Substring(0, MaxFieldLength) + StringTable.Lookup(-1905554995);
    }

    /// <summary>
    /// Throws when the value exceeds MaxFieldLength, naming the parameter and giving its length and
    /// the limit.
    /// </summary>
    private static void GuardFieldLength(string value, string paramName)
    {
        if (IsFieldTooLong(value))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905554985) + paramName
                + StringTable.Lookup(-1905554976) + value.Length.ToString()
                + StringTable.Lookup(-1905554963) + MaxFieldLength.ToString()
                + StringTable.Lookup(-1905528511));
    }

    /// <summary>
    /// Extracts 60 characters of context on either side of a match.
    /// </summary>
    private static string SearchSnippet(string content, int startIdx, int queryLength)
    {
        // Example: a match at index 30 of length 5 in 500 characters gives a = 0 and b = 95, so
        // there is no leading marker but a trailing one.
        int a = Math.Max(0, startIdx - 60);
        int b = Math.Min(content.Length, startIdx + queryLength + 60);
        // Newlines become spaces so the snippet stays on one line, then surrounding whitespace is
        // trimmed.
        var snippet = content.Substring(a, b - a).Replace('\n', ' ').Trim();
        return (a > 0 ? StringTable.Lookup(-1905554995) : string.Empty) + snippet
            + (b < content.Length ? StringTable.Lookup(-1905554995) : string.Empty);
    }

    private static IEnumerable<NotesPageViewModel> GetOpenPages()
    {
        // ToList takes a snapshot of the open dialogs, so the caller iterates a fixed list.
        return FileOperations.GetDialogs().OfType<NotesPageViewModel>().ToList();
    }

    /// <summary>Reloads the note list of every open pad; true when at least one was refreshed.</summary>
    private static async Task<bool> RefreshOpenPagesAsync()
    {
        bool refreshed = false;
        // An exception ends the loop silently; pages refreshed before it still make the result
        // true.
        try
        {
            foreach (var page in GetOpenPages())
            {
                await page.RefreshNotesAsync();
                refreshed = true;
            }
        }
        catch (Exception)
        {
        }
        return refreshed;
    }

    /// <summary>
    /// Brings a notes pad forward (opening a new one when none is open or when
    /// <paramref name="createIfMissing"/> is set) and selects the note in it.
    /// </summary>
    private static async Task<NotesPageViewModel> FindOrOpenPageAsync(string noteId, bool createIfMissing)
    {
        // EnsureInitialized runs before any page lookup or creation.
        FileOperations.EnsureInitialized();
        // Setting createIfMissing skips open pages entirely, so a new page is always opened in
        // that case.
        var page = createIfMissing ? null : GetOpenPages().FirstOrDefault();
        if (page != null)
        {
            FileOperations.ActivateDialog(page);
            var note = FindNoteInPage(page, noteId);
            // When the note is absent from the page's list, the page reloads once and searches
            // again; if it is still absent, the page is returned with its selection unchanged.
            if (note == null)
            {
                await page.RefreshNotesAsync();
                note = FindNoteInPage(page, noteId);
            }
            if (note != null)
                page.SelectedNote = note;
            return page;
        }

        // A fresh page is built up through the container and opened as a tab.
        var created = ContainerExtensions.BuildUp<NotesPageViewModel>(new NotesPageViewModel(), false);
        TabsControlManager.Instance.Open(created, null, true);
        // Polls up to forty times at 100 ms for the new page's items to load; if they never do,
        // the note is not selected and the page is returned anyway.
        for (int attempt = 0; attempt < 40 && (created.Items == null || created.Items.Count == 0); attempt++)
            await Task.Delay(100);

        var found = FindNoteInPage(created, noteId);
        if (found != null)
            created.SelectedNote = found;
        return created;
    }

    private static NoteViewModel FindNoteInPage(NotesPageViewModel page, string noteId)
    {
        // A null page or item list yields null rather than throwing.
        if (page != null && page.Items != null)
            return page.Items.FirstOrDefault(n => n.Id == noteId);
        return null;
    }

    /// <summary>
    /// Holds a note's loaded text and two flags that the write and read tools echo back to the
    /// caller.
    /// </summary>
    private sealed class NoteContentInfo
    {
        public string Text { get; set; }

        public bool IsTruncated { get; set; }

        public bool IsPartial { get; set; }
    }
}
