/*
 * Runs a code editor page inside the local web-app host. It loads the current file into the page
 * by URL, switches the page theme, and on save reads the page's text back and writes it to disk.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;

namespace AceC9
{
    public class App : LocalWebApp
    {
        public App()
        {
        }

        public override string DisplayName => Constants.CodeEditorName;

        /// <summary>
        /// Claims default status for every file, whatever its type.
        /// </summary>
        public override bool IsDefault(FileEntryBase file) => true;

        protected override Type ViewModelType => typeof(AppViewModel);

        public void ChangeEditorTheme(string themeName)
        {
            // The page receives a full theme path, e.g. "dracula" becomes "ace/theme/dracula".
            CallJsFunction("setAceTheme", "ace/theme/" + themeName);
            CallJsFunction("setAceTheme", "ace/theme/" + themeName);
        }

        public void LoadDocument()
        {
            string url = BaseUrl + Constants.HttpFileUrl + File.Name.UpperCaseUrlEncode();
            CallJsFunction("loadDocument", url);
        }

        protected override TemplateFileType GetTemplateFileType(string extension)
        {
            return TemplateFileType.local;
        }

        protected override async Task OnSaving()
        {
            string content = await EvaluateScript("getAceContent()");
            // An empty result skips the write, so an editor with no text leaves the file on disk
            // unchanged.
            if (!string.IsNullOrEmpty(content))
            {
                // File.ID is used as the disk path, and Truncate empties the existing file before
                // the new text goes in.
                FileStream fs = new FileStream(File.ID, FileMode.Truncate);
                StreamWriter sw = new StreamWriter(fs);
                // The editor text is written as is.
                await sw.WriteAsync(content);
                sw.Close();
                // Size is read from disk after Close, so it counts the bytes actually written.
                File.Size = new FileInfo(File.ID).Length;
            }
        }
    }
}
