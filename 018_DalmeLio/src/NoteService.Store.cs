using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Models.Notes;
using DalmeLio.Requests.Services;
using DalmeLio.ViewModels.Notes;
using Mcp.Bridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal static partial class NoteService
{
    /// <summary>
    /// Creates a note with the name and category, and with the content read as markdown, plain text or block
    /// JSON (as GetNoteContent reads it); open pads reload their list.
    /// </summary>
    public static async Task<JObject> CreateNote(string name, string category, string content, string mode)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905600935));
        GuardFieldLength(name, StringTable.Lookup(-1905547424));
        GuardFieldLength(category, StringTable.Lookup(-1905542222));

        var note = await GetDatabase().Create(name.Trim(), string.IsNullOrWhiteSpace(category) ? null : category.Trim());
        if (!string.IsNullOrEmpty(content))
        {
            var json = new JObject { [StringTable.Lookup(-1905539657)] = ReadBlocks(content, mode) }.ToString(Formatting.None);
            await UpdateNoteAsync(note.Id, json);
            note.Content = json;
        }
        bool refreshed = await McpEnvironment.RunOnUiThreadAsync(RefreshOpenPagesAsync);

        var result = SummariseNote(note);
        result[StringTable.Lookup(-1905544722)] = true;
        result[StringTable.Lookup(-1905542269)] = refreshed;
        return McpEnvelope.Ok(result);
    }

    /// <summary>
    /// Renames a note and/or moves it to another category; a null argument keeps that field, an empty category
    /// clears it.
    /// </summary>
    public static async Task<JObject> ReplaceInNote(string noteId, string name, string category)
    {
        var note = await LoadNoteAsync(noteId);
        GuardFieldLength(name, StringTable.Lookup(-1905547424));
        GuardFieldLength(category, StringTable.Lookup(-1905542222));
        if (name != null && string.IsNullOrWhiteSpace(name))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905600935));

        string newName = name == null ? note.Name : name.Trim();
        string newCategory = category == null ? note.Category : (string.IsNullOrWhiteSpace(category) ? null : category.Trim());
        await GetDatabase().Rename(note.Id, newName, newCategory);
        bool refreshed = await McpEnvironment.RunOnUiThreadAsync(RefreshOpenPagesAsync);

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = newName,
            [StringTable.Lookup(-1905542222)] = newCategory,
            [StringTable.Lookup(-1905553545)] = true,
            [StringTable.Lookup(-1905542269)] = refreshed,
        });
    }

    /// <summary>
    /// Deletes a note; open pads reload their list.
    /// </summary>
    public static async Task<JObject> DeleteNote(string noteId)
    {
        var note = await LoadNoteAsync(noteId);
        await GetDatabase().Delete(note.Id);
        bool refreshed = await McpEnvironment.RunOnUiThreadAsync(RefreshOpenPagesAsync);

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905554050)] = true,
            [StringTable.Lookup(-1905542269)] = refreshed,
        });
    }

    /// <summary>
    /// Shows the note in a notes pad (a new one with <paramref name="newTab"/>).
    /// </summary>
    public static async Task<JObject> OpenNote(string noteId, bool newTab)
    {
        var note = await LoadNoteAsync(noteId);
        var page = await McpEnvironment.RunOnUiThreadAsync(() => FindOrOpenPageAsync(note.Id, newTab));

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905535433)] = page?.Title,
            [StringTable.Lookup(-1905535887)] = page?.SelectedNote?.Id == note.Id,
        });
    }

    /// <summary>
    /// Exports the note to a PDF file through its notes pad (NotesHttpHandler.ExportToPdf); the path is a rooted
    /// folder or the file itself. An existing file is replaced only with <paramref name="overwrite"/>.
    /// </summary>
    public static async Task<JObject> ExportNote(string noteId, string path, bool overwrite)
    {
        var note = await LoadNoteAsync(noteId);
        if (string.IsNullOrWhiteSpace(path))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905543315));

        var filePath = ResolveExportPath(path, note.Name);
        if (File.Exists(filePath))
        {
            if (!overwrite)
                throw new CodedException(StringTable.Lookup(-1905546616),
                    StringTable.Lookup(-1905525114) + filePath + StringTable.Lookup(-1905600959));
            File.Delete(filePath);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));

        bool started = await McpEnvironment.RunOnUiThreadAsync(async () =>
        {
            var page = await FindOrOpenPageAsync(note.Id, false);
            if (page.SelectedNote?.Id != note.Id || !await WaitForEditorAsync(page))
                return false;
            return await page.ExportToPdfAsync(filePath);
        });
        if (!started)
            throw new CodedException(StringTable.Lookup(-1905535305), StringTable.Lookup(-1905535417));

        long size = await WaitForFileSizeAsync(filePath);
        if (size == 0L)
            throw new CodedException(StringTable.Lookup(-1905562033), StringTable.Lookup(-1905525114) + filePath + StringTable.Lookup(-1905547971));

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905536609)] = filePath,
            [StringTable.Lookup(-1905543562)] = size,
        });
    }

    /// <summary>
    /// Types the text into the note's editor at the cursor, as a user would (the pad saves it as it saves any
    /// edit).
    /// </summary>
    public static async Task<JObject> SaveNoteContent(string noteId, string text)
    {
        if (string.IsNullOrEmpty(text))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905542655));

        var note = await LoadNoteAsync(noteId);
        bool typed = await McpEnvironment.RunOnUiThreadAsync(async () =>
        {
            var page = await FindOrOpenPageAsync(note.Id, false);
            if (page.SelectedNote?.Id != note.Id || !await WaitForEditorAsync(page))
                return false;
            bool done = await page.TypeIntoEditorAsync(text);
            if (done)
                page.MarkNoteDirty();
            return done;
        });

        return McpEnvelope.Ok(new JObject
        {
            [StringTable.Lookup(-1905548829)] = note.Id,
            [StringTable.Lookup(-1905547424)] = note.Name,
            [StringTable.Lookup(-1905553545)] = typed,
        });
    }

    /// <summary>
    /// A pad that has just opened gets its editor when its browser has loaded; waits up to five seconds for it.
    /// </summary>
    private static async Task<bool> WaitForEditorAsync(NotesPageViewModel page)
    {
        for (int attempt = 0; attempt < 50 && page.GetBrowserHandler() == null; attempt++)
            await Task.Delay(100);
        return page.GetBrowserHandler() != null;
    }

    private static INotesRequestsService GetDatabase()
    {
        return FileToolHandlers.Resolve<INotesRequestsService>();
    }

    /// <summary>
    /// The note's text: the stored content, or the editor's when an open pad shows the note with unsaved edits.
    /// IsPartial: such edits exist but could not be read (the stored text is returned). IsTruncated: the stored
    /// text is not block JSON and is read as plain text (a write stores it as blocks).
    /// </summary>
    private static async Task<NoteContentInfo> LoadNoteContentAsync(NoteItem note)
    {
        var info = new NoteContentInfo { Text = note.Content };
        try
        {
            // The pads are looked up on the UI thread (GetDialogs reads the main window).
            string edited = await McpEnvironment.RunOnUiThreadAsync(async () =>
            {
                var handler = GetOpenPages().FirstOrDefault(p => p.SelectedNote?.Id == note.Id && p.GetBrowserHandler() != null)?.GetBrowserHandler();
                if (handler == null || !await handler.IsDirtyAsync())
                    return null;
                return await handler.GetContentAsync() ?? string.Empty;
            });
            if (!string.IsNullOrEmpty(edited))
                info.Text = edited;
            else if (edited != null)
                info.IsPartial = true;
        }
        catch (Exception)
        {
            info.IsPartial = true;
        }

        info.IsTruncated = !string.IsNullOrWhiteSpace(info.Text) && !MarkdownJsonConverter.IsBlockJson(info.Text);
        return info;
    }

    /// <summary>
    /// Puts the stored content into every open pad that shows the note; true when at least one did.
    /// </summary>
    private static async Task<bool> SyncOpenPadsAsync(string noteId, string json)
    {
        try
        {
            return await McpEnvironment.RunOnUiThreadAsync(() =>
            {
                bool shown = false;
                foreach (var page in GetOpenPages())
                {
                    var item = page.Items?.FirstOrDefault(n => n.Id == noteId);
                    if (item != null)
                    {
                        item.Content = json;
                        item.Updated = DateTime.Now;
                    }
                    if (page.SelectedNote?.Id == noteId)
                    {
                        page.UpdateNoteContent(noteId, json);
                        shown = true;
                    }
                }
                return Task.FromResult(shown);
            });
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The blocks of a content argument: markdown by default, plain text or block JSON by mode (as GetNoteContent).
    /// </summary>
    private static JArray ReadBlocks(string source, string mode)
    {
        if (string.Equals(mode, StringTable.Lookup(-1905538406), StringComparison.OrdinalIgnoreCase))
            return MarkdownJsonConverter.TextToJsonArray(source);
        if (string.Equals(mode, StringTable.Lookup(-1905538418), StringComparison.OrdinalIgnoreCase))
            return MarkdownJsonConverter.TryParseJsonArray(source);
        return MarkdownJsonConverter.MarkdownToJson(source);
    }
}
