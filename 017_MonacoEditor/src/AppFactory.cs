/*
 * Lets the editor open text files, detected by MIME type or extension, and any other file only
 * when the apps setting allowing that is on.
 */
using DalmeLio.Apps;
using DalmeLio.Apps.Settings;
using DalmeLio.Core.Models;
using MonacoEditor;

namespace MonacoEditor
{
    public class AppFactory : AppFactoryBase
    {
        public override bool IsForWin10OrLater => true;

        public override bool CanOpen(FileEntryBase file, OpenType openType)
        {
            if (MimeTypeHelper.IsTextFile(file.MimeType, file.Extension))
                return true;

            return SettingsService.GetSettings<SettingsApps>().AllowTextEditorOpenAnyFile;
        }
    }
}
