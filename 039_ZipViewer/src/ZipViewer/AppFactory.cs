/*
 * Lets the host open a file with this app unless the open type is Transfer, comparing the
 * lower-cased extension with one resource string.
 */
using DalmeLio.Apps;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using System;
using System.Linq;

namespace ZipViewer
{
    public class AppFactory : AppFactoryBase
    {
        public override bool CanOpen(FileEntryBase file, OpenType openType)
        {
            if (openType == OpenType.Transfer) return false;
            return file.Extension.ToLower() == ResourceStrings.Lookup(2056854446);
        }

    }
}
