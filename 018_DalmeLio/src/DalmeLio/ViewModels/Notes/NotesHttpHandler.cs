/*
 * Serves a Chromium-hosted note editor page from a local HTTP controller and links it to the notes
 * view model. The constructor points the browser at the uiTests.html route. GetFile fills that
 * page's placeholders from settings and the current skin, and serves other files only from under
 * the application directory. The page then calls back through /get, /save and /notify-dirty. The
 * remaining methods run JavaScript in the page for search, typing, dirty checks, content export,
 * theme switching and PDF printing. Most of them return early or give a default result once the
 * browser is disposed.
 */
using CefSharp;
using CefSharp.Wpf;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Models;
using NeatView.Misc;
using RalroRel.HttpServer;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DalmeLio.Misc;
using RalroRel.CFL;

namespace DalmeLio.ViewModels.Notes
{
    internal class NotesHttpHandler : BaseHttpController
    {
        private readonly ChromiumWebBrowser _browser;
        private readonly NotesPageViewModel _notesPageViewModel;

        public NotesHttpHandler(ChromiumWebBrowser browser, NotesPageViewModel notesPageViewModel)
        {
            _browser = browser;
            _notesPageViewModel = notesPageViewModel;
            // The first request comes from this URL, which GetFile answers with the templated
            // editor page.
            _browser.LoadUrl(HttpServer.Url + "/" + HttpRequestHandlerId + "/file/uiTests.html");
            // AppSkin.Current is a shared static instance, so this subscription keeps the handler
            // reachable until Dispose removes it.
            AppSkin.Current.SkinChanged += Current_SkinChanged;
        }

        public IConfiguration Configuration { get; set; }

        /// <summary>
        /// This property and Logger must be set before requests arrive, because GetFile and
        /// LogRequestError use them without null checks.
        /// </summary>
        public ISettingsService SettingsService { get; set; }

        public ILogger<NotesHttpHandler> Logger { get; set; }

        public override Task LogRequestError(Exception exception)
        {
            Logger.LogError(exception, "An unhandled exception has occurred while executing the request.");
            return Task.CompletedTask;
        }

        [HttpMethod("GET", "/file/*")]
        public async Task GetFile(HttpRequestArgs args)
        {
            try
            {
                // Six is the length of "/file/", so the route prefix is dropped and slashes become
                // Windows separators; for example "/file/css/a.css" becomes "css\a.css".
                string filepath = args.Request.Path.Substring(6).Replace('/', '\\');
                string baseDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                string fullFilePath = Path.GetFullPath(Path.Combine(baseDirectory, filepath));

                var settings = SettingsService.GetSettings<SettingsNotes>();

                Stream fileStream;
                // The editor page is built from an embedded resource rather than from disk, so it
                // never goes through the directory check below.
                if (filepath.EndsWith("uiTests.html"))
                {
                    string text = CommonHelper.GetTextResource("Resources.uiTests.html",
                        Assembly.GetExecutingAssembly());
                    text = text.Replace("{{currentUrl}}", HttpServer.Url + "/" + HttpRequestHandlerId);
                    text = text.Replace("{{font-size}}", settings.FontSize);
                    text = text.Replace("{{editor-theme}}", AppSkin.Current.IsDark ? "dark" : "light");

                    // The placeholders are filled before encoding, so Content-Length below counts
                    // the UTF-8 bytes of the final text.
                    fileStream = new MemoryStream(Encoding.UTF8.GetBytes(text));
                }
                else
                {
                    // Paths that resolve outside the base directory, such as those using "..", end
                    // the request without writing any response.
                    if (!IsUnderDirectory(fullFilePath, baseDirectory))
                    {
                        return;
                    }
                    fileStream = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }

                // For the embedded page this path points to a file that may not exist, but only
                // its extension is read to pick the MIME type.
                FileInfo fileInfo = new FileInfo(fullFilePath);
                args.Response.Headers.Add(new HttpHeader("Content-Type", MimeTypeMap.GetMimeType(fileInfo.Extension)));
                args.Response.Headers.Add(new HttpHeader("Content-Length", fileStream.Length.ToString()));
                args.Response.Write(fileStream);
                fileStream.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends a trailing separator before the prefix test, so a base of "C:\app" does not
        /// match "C:\apple\x.js".
        /// </summary>
        private static bool IsUnderDirectory(string fullPath, string directory)
        {
            string root = directory.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? directory
                : directory + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        [HttpMethod("POST", "/save")]
        public async Task Save(HttpRequestArgs args)
        {
            // The raw request body is passed on unchanged as the new note content.
            var newContent = args.Request.GetContentBody();

            _notesPageViewModel.SaveNoteContent(newContent);
            await Task.CompletedTask;
        }

        [HttpMethod("POST", "/notify-dirty")]
        public async Task NotifyDirty(HttpRequestArgs args)
        {
            _notesPageViewModel.MarkNoteDirty();
            await Task.CompletedTask;
        }

        [HttpMethod("GET", "/get")]
        public async Task Get(HttpRequestArgs args)
        {
            // The page requests content once it is ready, so this call also closes the busy dialog
            // shown while it loads.
            _notesPageViewModel.CloseBusyDialog();
            var noteContent = _notesPageViewModel?.SelectedNote?.Content;
            // A missing note or null content is sent as an empty body, never as a null body.
            if (string.IsNullOrEmpty(noteContent))
            {
                noteContent = "";
            }
            args.Response.WriteString(noteContent, contentType: "text/plain;charset=utf-8");
            await Task.CompletedTask;
        }

        public void RefreshContent()
        {
            // Fire-and-forget: the page's loadContent is expected to call back into the /get
            // route.
            _ = _browser.ExecuteScriptAsync("window.loadContent();");
        }

        public async Task<int> FindInNoteAsync(string query)
        {
            if (_browser.IsDisposed)
            {
                return 0;
            }
            // Backslashes are escaped first so the backslashes added for quotes are not doubled;
            // a'b becomes a\'b inside the single-quoted JS string.
            var safeQuery = query.Replace(@"\", @"\\").Replace("'", @"\'");
            var response = await _browser.EvaluateScriptAsync($"executeSearch('{safeQuery}')");
            // A failed script or a non-integer result both count as zero matches.
            if (response.Success && response.Result is int count)
            {
                return count;
            }
            return 0;
        }

        public void NavigateMatch(int index)
        {
            if (!_browser.IsDisposed)
            {
                _ = _browser.ExecuteScriptAsync($"autoNodeSearch.goTo({index});");
            }
        }

        public void ClearSearch()
        {
            if (!_browser.IsDisposed)
            {
                _ = _browser.ExecuteScriptAsync("clearAutoNodeSearch();");
            }
        }

        public void FocusBrowser()
        {
            if (!_browser.IsDisposed)
            {
                _browser.Focus();
            }
        }

        internal async Task<bool> TypeIntoEditorAsync(string text)
        {
            // Carriage returns are removed, so Windows line endings reach the editor as single \n
            // escapes.
            var safeText = (text ?? string.Empty)
                .Replace(@"\", @"\\")
                .Replace("'", @"\'")
                .Replace("\n", @"\n")
                .Replace("\r", string.Empty)
                .Replace("\t", @"\t");
            var response = await _browser.EvaluateScriptAsync($"return window.typeIntoEditorAsync('{safeText}')");
            // Reports only whether the script ran, not what typeIntoEditorAsync returned.
            return response.Success;
        }

        public Task<bool> IsDirtyAsync()
        {
            return IsDirtyInner();

            async Task<bool> IsDirtyInner()
            {
                try
                {
                    if (_browser.IsDisposed)
                    {
                        return false;
                    }
                    // Optional chaining gives false when no editor exists, and the catch turns
                    // script or browser errors into false as well.
                    var response = await _browser.EvaluateScriptAsync("return window.editor?.isDirty || false");
                    return response.Success && response.Result is bool dirty && dirty;
                }
                catch { return false; }
            }
        }

        public Task<string> GetContentAsync()
        {
            return GetContentInner();

            async Task<string> GetContentInner()
            {
                if (_browser.IsDisposed)
                {
                    return null;
                }
                var response = await _browser.EvaluateScriptAsync("return window.editor?.exportToFile() || ''");
                // Returns null when disposed or on failure, but an empty string when the page has
                // no editor.
                return response.Success ? response.Result as string : null;
            }
        }

        public override void Dispose()
        {
            AppSkin.Current.SkinChanged -= Current_SkinChanged;
        }

        private void Current_SkinChanged(object sender, EventArgs e)
        {
            if (_browser.IsDisposed)
            {
                return;
            }

            var theme = AppSkin.Current.IsDark ? "dark" : "light";
            _ = _browser.ExecuteScriptAsync("if (window.editor && window.editor.setTheme) { window.editor.setTheme('" + theme + "'); }");
        }

        public async Task ExportToPdf(string path)
        {
            var isDark = AppSkin.Current.IsDark;
            // Forces the light theme for printing; the script runs without waiting, so the 300 ms
            // delay gives the page time to re-render before the PDF is taken.
            _ = _browser.ExecuteScriptAsync("if (window.setEditorTheme) { window.setEditorTheme('light', '" + isDark.ToString().ToLower() + "'); }");
            await Task.Delay(300);

            _ = await _browser.PrintToPdfAsync(path, null);

            // Calls setEditorTheme again with the saved isDark flag once printing has finished.
            _ = _browser.ExecuteScriptAsync("if (window.setEditorTheme) { window.setEditorTheme('" + isDark.ToString().ToLower() + "'); }");
        }
    }
}
