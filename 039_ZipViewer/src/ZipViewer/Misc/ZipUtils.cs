using System;

namespace ZipViewer.Misc;

public class ZipUtils
{
    /// <summary>
    /// Returns how many trailing bytes to read when searching for the archive's directory records.
    /// The result always fits in an int because every branch caps it.
    /// </summary>
    public static int CalculateBytesToRead(long fileSize)
    {
        if (fileSize <= 66581)
            // if file is only big enough to contain a Central Directory record and a End Of Central Directory record
            // read the whole file to find it
            return (int)fileSize;

        // For example, 10,000,000 bytes gives 100,000, while 50,000,000 bytes gives 500,000, which
        // is capped to 307,200.
        if (fileSize <= 104857600)
            // Read 1% of total size for archives with large file list,
            // but no more than 300Kb
            return Math.Min((int)(fileSize * 0.01), 307200);

        // Above 104,857,600 bytes a fixed 512,000 is read. This is more than the 307,200 cap used
        // below that size.
        return 512000;
    }
}
