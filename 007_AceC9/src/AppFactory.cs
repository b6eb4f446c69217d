/*
 * Decides by MIME type which files the editor accepts: two listed binary types and any type that
 * begins with "text".
 */
using DalmeLio.Apps;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using System;

namespace AceC9
{
    public class AppFactory : AppFactoryBase
    {
        public AppFactory()
        {
        }

        public override bool IsForWin10OrLater => true;

        public override bool CanOpen(FileEntryBase file, OpenType openType)
        {
            switch (file.MimeType)
            {
                case "application/x-dosexec":
                case "application/x-java-archive":
                    return true;
            }

            // For example, "text/x-csharp" passes and "image/png" does not.
            return file.MimeType.StartsWith("text");
        }
    }
}
