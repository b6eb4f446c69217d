/*
 * Opens nothing shared. Otherwise it accepts files whose MIME type starts with string 689387705,
 * the same test BrowserExtension uses, and a null MIME type gives false.
 */
using DalmeLio.Apps;
using DalmeLio.Core.Models;

namespace VideoPlayer
{
    public class AppFactory : AppFactoryBase
    {
        public override bool CanOpen(FileEntryBase file, OpenType openType)
        {
            if (openType == OpenType.Share)
            {
                return false;
            }

            return file.MimeType != null && file.MimeType.StartsWith(StringDecryptor.GetString(689387705));
        }
    }
}
