/*
 * Builds a ZipEntry tree from a ZIP archive read fully into memory. ParseZipStructure copies the
 * stream; FindEndOfCentralDirectory scans backward for the end record. ReadCentralDirectory walks
 * each central directory entry, decoding its name, making a node and passing it to InsertNode,
 * which creates any missing folder nodes along the path. Names use UTF-8 when the entry's flag
 * says so; otherwise a list of encodings is tried until one yields mostly readable text. Any
 * failure is rethrown as InvalidDataException wrapping the cause.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public static class ZipParser
{
    private static (int centralDirOffset, ushort totalEntries, int directorySize) FindEndOfCentralDirectory(byte[] zipData)
    {
        // Scanning backward from the last four-byte position makes the last match in the data win.
        // In the ZIP end record, +10 holds the total entry count and +16 the central directory's
        // start offset; that second value is used as the start position below, and the returned
        // first item is the signature's own position.
        for (var i = zipData.Length - 4; i >= 0; i--)
            if (BitConverter.ToUInt32(zipData, i) == 0x06054b50)
            {
                var totalEntries = BitConverter.ToUInt16(zipData, i + 10);
                var directorySize = BitConverter.ToInt32(zipData, i + 16);
                return (i, totalEntries, directorySize);
            }

        throw new InvalidDataException(ResourceStrings.Lookup(2056853984));
    }

    private static void ReadCentralDirectory(byte[] zipData, long fullFileSize, (int centralDirOffset, ushort totalEntries, int directorySize) endRecord,
        ZipEntry root, string archiveName)
    {
        // fileOffset counts the bytes of the full file that precede zipData, so a supplied tail
        // can still be indexed; for example, file size 10000, buffer 4000 and offset 7000 give pos
        // 1000.
        var fileOffset = fullFileSize - zipData.Length;
        var pos = (int)(endRecord.directorySize - fileOffset);

        // 46 is the fixed size of a central directory header before its variable-length name,
        // extra field and comment.
        if (pos < 0 || pos + 46 > zipData.Length)
            throw new InvalidDataException($"Central directory position is out of range: {pos}. ZIP data size: {zipData.Length}");

        for (var i = 0; i < endRecord.totalEntries; i++)
        {
            if (pos + 46 > zipData.Length)
                throw new InvalidDataException($"Central directory entry #{i} exceeds data boundary.");

            var centralDirSignature = BitConverter.ToUInt32(zipData, pos);
            if (centralDirSignature != 0x02014b50)
                throw new InvalidDataException(
                    $"Unexpected central directory header. Signature: 0x{centralDirSignature:X8} at position 0x{pos:X}");

            var versionMadeBy = BitConverter.ToUInt16(zipData, pos + 4);
            var versionNeeded = BitConverter.ToUInt16(zipData, pos + 6);
            var flags = BitConverter.ToUInt16(zipData, pos + 8);
            var compressionMethod = BitConverter.ToUInt16(zipData, pos + 10);
            var time = BitConverter.ToUInt16(zipData, pos + 12);
            var date = BitConverter.ToUInt16(zipData, pos + 14);
            var crc32 = BitConverter.ToUInt32(zipData, pos + 16);
            var compressedSize = BitConverter.ToUInt32(zipData, pos + 20);
            var uncompressedSize = BitConverter.ToUInt32(zipData, pos + 24);
            var fileNameLength = BitConverter.ToUInt16(zipData, pos + 28);
            var extraFieldLength = BitConverter.ToUInt16(zipData, pos + 30);
            var fileCommentLength = BitConverter.ToUInt16(zipData, pos + 32);
            var diskNumber = BitConverter.ToUInt16(zipData, pos + 34);
            var internalAttrs = BitConverter.ToUInt16(zipData, pos + 36);
            var externalAttrs = BitConverter.ToUInt32(zipData, pos + 38);
            var relativeOffset = BitConverter.ToUInt32(zipData, pos + 42);

            // Only the name is bounds-checked; the extra field and comment lengths just advance
            // pos, and the next entry's check catches an overrun.
            if (pos + 46 + fileNameLength > zipData.Length)
                throw new InvalidDataException($"File name in central directory entry #{i} exceeds data boundary.");

            var fileName = DetectFileNameEncoding(zipData, pos + 46, fileNameLength, flags, versionMadeBy);

            // A directory if the MS-DOS directory attribute bit 0x10 is set, or if the name ends
            // with the same resource string InsertNode places between path parts.
            var isDirectory = (externalAttrs & 0x10) != 0 || fileName.EndsWith(ResourceStrings.Lookup(2056853721));

            // InsertNode overwrites Name and FullPath when it adds this node; a node it skips
            // keeps these values.
            var newNode = new ZipEntry
            {
                Name = Path.GetFileName(fileName),
                FullPath = Path.Combine(archiveName, fileName).Replace('\\', '/'),
                IsDirectory = isDirectory,
                CompressedSize = compressedSize,
                UncompressedSize = uncompressedSize,
                ModifiedDate = GetFileDateTime(date, time)
            };

            InsertNode(root, fileName, newNode);

            // 0x2E is the same fixed 46-byte header size.
            pos += 0x2E + fileNameLength + extraFieldLength + fileCommentLength;
        }
    }

    private static string DetectFileNameEncoding(byte[] data, int offset, int length, ushort flags, ushort versionMadeBy)
    {
        // Bit 11 of the general-purpose flags marks a UTF-8 name in the ZIP format.
        var isUtf8FlagSet = (flags & 0x800) != 0;

        if (isUtf8FlagSet) return Encoding.UTF8.GetString(data, offset, length);

        var detectedEncoding = DetectEncoding(data, offset, length, versionMadeBy);
        try
        {
            return detectedEncoding.GetString(data, offset, length);
        }
        catch (Exception)
        {
            try
            {
                return Encoding.UTF8.GetString(data, offset, length);
            }
            catch
            {
                return Encoding.UTF8.GetString(data, offset, length).Replace('�', '?');
            }
        }
    }

    private static Encoding DetectEncoding(byte[] data, int offset, int length, ushort versionMadeBy)
    {
        // The high byte of "version made by" is the host system code; both branches below call the
        // same trial, so the result doesn't depend on it.
        var platform = (byte)(versionMadeBy >> 8);

        // A name that decodes as strict UTF-8 is accepted before the platform is considered.
        if (IsValidUtf8(data, offset, length)) return Encoding.UTF8;

        switch (platform)
        {
            case 0:
            case 1:
            case 2:
            case 3:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
            case 19:
                return TryDetectCommonEncodings(data, offset, length);
            case 4:
            case 6:
            case 7:
            case 8:
            case 9:
            default:
                return TryDetectCommonEncodings(data, offset, length);
        }
    }

    private static bool IsValidUtf8(byte[] data, int offset, int length)
    {
        try
        {
            var decoder = Encoding.UTF8.GetDecoder();
            // ExceptionFallback makes invalid byte sequences throw, which the catch turns into
            // false; the U+FFFD test also rejects names that literally contain the replacement
            // character.
            decoder.Fallback = DecoderFallback.ExceptionFallback;
            var chars = new char[decoder.GetCharCount(data, offset, length)];
            decoder.GetChars(data, offset, length, chars, 0);
            var result = new string(chars);
            var invalidChar = '�';
            return !result.Contains(invalidChar.ToString());
        }
        catch
        {
            return false;
        }
    }

    private static Encoding TryDetectCommonEncodings(byte[] data, int offset, int length)
    {
        // The array is built outside the per-encoding try, so an encoding name the runtime cannot
        // resolve throws out of this method instead of being skipped.
        var commonEncodings = new[]
        {
            Encoding.UTF8,
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853665)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853692)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853647)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853658)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853610)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853628)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853575)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853588)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853541)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853558)),
            Encoding.GetEncoding(ResourceStrings.Lookup(2056853511))
        };

        // The first encoding that decodes without error and passes IsReadableString wins. UTF-8
        // comes first, but since it already failed IsValidUtf8, its strict decoder throws here and
        // is skipped; with no winner, UTF-8 is returned.
        foreach (var encoding in commonEncodings)
            try
            {
                var decoder = encoding.GetDecoder();
                decoder.Fallback = DecoderFallback.ExceptionFallback;
                var chars = new char[decoder.GetCharCount(data, offset, length)];
                decoder.GetChars(data, offset, length, chars, 0);
                var result = new string(chars);

                if (IsReadableString(result)) return encoding;
            }
            catch
            {
            }

        return Encoding.UTF8;
    }

    private static bool IsReadableString(string str)
    {
        // Requires at least 80% of characters to be neither control characters (tab, newline and
        // carriage return excepted) nor U+FFFD. A control character met before that share is
        // reached returns false at once: "ABCDEFGH" plus two trailing controls passes, but the
        // same control characters placed first fail.
        if (string.IsNullOrEmpty(str)) return false;

        var readableCharCount = 0;
        foreach (var c in str)
            if (char.IsControl(c) && c != '\t' && c != '\n' && c != '\r')
            {
                if (readableCharCount < str.Length * 0.8) return false;
            }
            else if (c != '\uFFFD')
            {
                readableCharCount++;
            }

        return readableCharCount >= str.Length * 0.8;
    }

    public static ZipEntry ParseZipStructure(Stream zipStream, long fullFileSize, string archiveName)
    {
        try
        {
            byte[] zipData;
            using (var ms = new MemoryStream())
            {
                // Copies from the stream's current position to its end, so the whole archive, or
                // the supplied tail, is held in memory.
                zipStream.CopyTo(ms);
                zipData = ms.ToArray();
            }

            var endRecord = FindEndOfCentralDirectory(zipData);

            var root = new ZipEntry
            {
                Name = Path.GetFileName(archiveName),
                FullPath = ResourceStrings.Lookup(2056853721) + archiveName.TrimStart('/'),
                IsDirectory = true
            };

            ReadCentralDirectory(zipData, fullFileSize, endRecord, root, archiveName);

            return root;
        }
        catch (Exception ex)
        {
            // Every exception, the range checks included, surfaces as one InvalidDataException
            // with the original as its inner exception.
            throw new InvalidDataException(ResourceStrings.Lookup(2056853521), ex);
        }
    }

    private static void InsertNode(ZipEntry root, string filePath, ZipEntry newNode)
    {
        var parts = SplitPath(filePath);
        // A name that is empty or made only of separators yields no parts, and its node is
        // dropped.
        if (parts.Length == 0) return;

        var currentNode = root;
        var currentPath = root.FullPath;

        // Every part but the last is a folder, matched among the current children by Name alone
        // and created as a directory node if missing; an existing file node with that name is
        // descended into too.
        for (var i = 0; i < parts.Length - 1; i++)
            if (!string.IsNullOrEmpty(parts[i]))
            {
                currentPath = currentPath.TrimEnd('/') + ResourceStrings.Lookup(2056853721) + parts[i];
                var folder = currentNode.Children.Find(c => c.Name == parts[i]);
                if (folder == null)
                {
                    folder = new ZipEntry
                    {
                        Name = parts[i],
                        FullPath = currentPath,
                        IsDirectory = true
                    };
                    currentNode.Children.Add(folder);
                }

                currentNode = folder;
            }

        var fileName = parts[parts.Length - 1];

        // A directory whose folder already exists is skipped, so an explicit directory record never
        // duplicates the folder made on demand.
        if (!newNode.IsDirectory || !currentNode.Children.Exists(c => c.Name == fileName && c.IsDirectory))
        {
            newNode.Name = fileName;
            newNode.FullPath = currentPath.TrimEnd('/') + ResourceStrings.Lookup(2056853721) + fileName;
            currentNode.Children.Add(newNode);
        }
    }

    private static string[] SplitPath(string path)
    {
        // Backslashes become slashes and empty segments are dropped, so "a//b\c/" yields a, b and
        // c.
        return path.Replace('\\', '/').Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Decodes MS-DOS fields: day in bits 0-4, month in 5-8, years since 1980 in 9-15; seconds are
    /// stored halved. For example, time 0x6B2F gives 13:25:30. An invalid field such as month 0
    /// makes the constructor throw, and DateTime.MinValue is returned.
    /// </summary>
    private static DateTime GetFileDateTime(ushort date, ushort time)
    {
        try
        {
            var day = date & 0x1F;
            var month = (date >> 5) & 0x0F;
            var year = (date >> 9) + 1980;

            var second = (time & 0x1F) * 2;
            var minute = (time >> 5) & 0x3F;
            var hour = (time >> 11) & 0x1F;

            return new DateTime(year, month, day, hour, minute, second);
        }
        catch
        {
            return DateTime.MinValue;
        }
    }
}
