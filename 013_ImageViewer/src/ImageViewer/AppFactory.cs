/*
 * Decides whether the image viewer can open a file. It refuses the download-then-open-all mode,
 * accepts extensions the bitmap check supports, and treats any exception from that check as
 * unsupported.
 */
using System;
using DalmeLio.Apps;
using DalmeLio.Core.Models;
using DalmeLio.Browser.Misc;

namespace ImageViewer;

public class AppFactory : AppFactoryBase
{
    public AppFactory()
    {
    }

    public override bool CanOpen(FileEntryBase file, OpenType openType)
    {
        // Only used for browser preview, not download OpenAfterAll
        if (openType == OpenType.DownloadOpenAfterAll)
            return false;

        try
        {
            return BitmapImageCheck.IsExtensionSupported(file.Extension);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
