/*
 * Hosts the Monaco editor as a local web app: it serves the editor's files as web resources, fills
 * the folders.js template with theme, font size and locale, and drives the page through JavaScript
 * calls to load a file, switch themes and fetch the edited text. Saving reads the page's content
 * and overwrites the file at File.ID, then refreshes the recorded size.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DalmeLio.Core.Models;
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Models.License;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Base;

namespace MonacoEditor
{
    public class App : LocalWebApp
    {
        public App()
        {
        }

        public ISettingsService SettingsService { get; set; }

        public override string DisplayName => "Monaco Editor";
        public override bool RequireFullDialog => true;
        public override LicenseTier MinTier => LicenseTier.Free;

        public override bool IsDefault(FileEntryBase file)
        {
            // PDFs are never the default for this editor, whatever the text-file check would say.
            if (file?.MimeType == "application/pdf" || file?.Extension == ".pdf")
                return false;
            return MimeTypeHelper.IsTextFile(file?.MimeType, file?.Extension);
        }

        protected override Type ViewModelType => typeof(AppViewModel);

        public void ChangeEditorTheme(String themeName)
        {
            try
            {
                // Any failure from the script call is swallowed, so theme changes never throw to
                // callers.
                this.CallJsFunction("changeEditorTheme", themeName);
            }
            catch
            { }
        }

        public void LoadDocument()
        {
            // The document is served from the local web app's "/file/*" route under its encoded
            // file name.
            var url = this.BaseUrl + "/file/" + File.Name.UpperCaseUrlEncode();
            CallJsFunction("loadDocument", url, File.Name);
        }

        protected override TemplateFileType GetTemplateFileType(string extension)
        {
            // Every extension is served as a web resource, regardless of its value.
            return TemplateFileType.WebResource;
        }

        protected override Dictionary<string, string> GetVars(FileEntryBase file)
        {
            // Only the folders.js template gets these substitutions; lang_code may be empty when
            // no matching locale bundle exists.
            if (file.Name == "folders.js")
            {
                int fontSize = SettingsService.GetSettings<DalmeLio.Apps.Settings.SettingsApps>().MonacoEditorFontSize;
                return new Dictionary<string, string>
                {
                    { "default_theme", NeatView.Misc.AppSkin.Current.IsDark ? "vs-dark" : "vs" },
                    { "font_size", fontSize.ToString() },
                    { "lang_code", GetCurrentMonacoLocale() }
                };
            }
            return base.GetVars(file);
        }

        // 将 DalmeLio 当前语言映射为 Monaco editor 可识别的 locale。
        // 只有在本地语言包存在时才返回对应的语言代码，否则返回空字符串。
        private string GetCurrentMonacoLocale()
        {
            string lang = Loc.Current.CurrentLanguage;
            if (string.IsNullOrEmpty(lang))
                return string.Empty;
            lang = lang.ToLowerInvariant();
            if (lang == "zh-cn") lang = "zh-hans"; // Monaco 使用 zh-hans 文件名
            if (HasMonacoLocaleBundle(lang))
                return lang;
            // Example: "pt-BR" becomes "pt-br"; without nls.messages.pt-br.js the base "pt" is
            // tried, while a single-part code like "de" with no bundle returns empty because its
            // base equals itself.
            string baseLang = lang.Split('-')[0];
            if (baseLang == lang || !HasMonacoLocaleBundle(baseLang))
                return string.Empty;
            return baseLang;
        }

        private bool HasMonacoLocaleBundle(string locale)
        {
            try
            {
                // Looks for LocalDirectoryPath/editor/min/vs/nls.messages.<locale>.js; any
                // exception from path handling counts as missing.
                return System.IO.File.Exists(Path.Combine(LocalDirectoryPath, "editor", "min", "vs", "nls.messages." + locale + ".js"));
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override async Task OnSaving()
        {
            // The page's getModalContent() result is the text to save; an empty result skips the
            // write.
            string script = await EvaluateScript("getModalContent()");
            if (!string.IsNullOrEmpty(script))
            {
                // Truncate empties the existing file before writing; the content is written as is.
                var file = new FileStream(File.ID, FileMode.Truncate);
                StreamWriter writeStream = new StreamWriter(file);
                await writeStream.WriteAsync(script);
                writeStream.Close();
                // Size is read after Close so the writer has flushed its buffer to disk.
                File.Size = new FileInfo(File.ID).Length;
            }
        }
    }
}
