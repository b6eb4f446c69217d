/*
 * Packs selected items into an .akey archive, unpacks an .akey archive into a folder, or downloads
 * a web URL into a folder. Each public method first resolves the destination directory. It then
 * hands the actual copying to TransferRegistry.StartFolderTransfer and adds summary fields to the
 * JObject that call returns. Extraction first decompresses into a folder beside the resolved input
 * path. That folder is then looked up through the local account's connection manager, so it can be
 * transferred like any other entry. Every failure is raised as a CodedException whose code comes
 * from StringTable.Lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Compression;
using DalmeLio.Transfers.Compression;
using DalmeLio.Transfers.Transfers;
using Newtonsoft.Json.Linq;

internal static partial class ArchiveTransferHelper
{
    /// <summary>
    /// Compress files and folders
    /// using .akey archive format.
    /// It can compress multiple items into a single .akey archive.
    /// Encryption/password protection is not supported.
    /// </summary>
    public static async Task<JObject> CompressAsync(JToken items, string destinationPath, string archiveName, int compressionLevel)
    {
        var options = new ArchiveOptions();
        options.ArchiveName = archiveName;
        // Null input, an empty list and items from different parent folders are all rejected here,
        // before the destination is resolved.
        var selected = await ResolveEntriesAsync(items);
        var destinationLocation = AccountPath.Parse(destinationPath);
        var destinationEntry = await FileEntryOperations.GetDirectoryEntryAsync(destinationLocation);

        // Name rules: with no name and one item "report.txt" the archive is "report.akey". With
        // several items it is "Compressed.akey". "backup" becomes "backup.akey", and "Backup.AKEY"
        // is kept because the suffix check ignores case.
        if (string.IsNullOrWhiteSpace(options.ArchiveName))
            options.ArchiveName = selected.Count == 1
                ? System.IO.Path.GetFileNameWithoutExtension(selected[0].Value.Name) + ".akey"
                : "Compressed.akey";
        else if (!options.ArchiveName.EndsWith(".akey", StringComparison.OrdinalIgnoreCase))
            options.ArchiveName = options.ArchiveName + ".akey";

        // A non-null entry at destination folder plus archive name means the file already exists,
        // and compression stops before any transfer starts.
        var existingEntry = await FileEntryOperations.GetEntryAsync(destinationLocation.WithPath(CombinePath(destinationEntry.FullName, options.ArchiveName)), false);
        if (existingEntry != null)
            throw new CodedException(StringTable.Lookup(-1905546616), "The file '" + options.ArchiveName + "' already exists. Please choose a different name.");

        // Level 0 or below falls back to 6, values above 9 are capped at 9 (12 gives 9), and 1 to
        // 9 pass through unchanged.
        options.CompressionOptions = new CompressionSettings
        {
            CompressionLevel = compressionLevel <= 0 ? 6 : Math.Min(compressionLevel, 9),
            ProtectionLevel = CompressionProtectionLevel.None,
            Password = null
        };

        var entryList = selected.Select(pair => pair.Value).ToList();
        // The archive name is given as the one output name, and options.ConfigureTransfer is
        // passed as the last argument.
        var outputResult = await TransferRegistry.StartFolderTransfer(
            entryList,
            destinationEntry,
            false,
            $"Compress {entryList.Count} item(s) into {options.ArchiveName}",
            new[] { options.ArchiveName },
            options.ConfigureTransfer);
        outputResult["outputFile"] = options.ArchiveName;
        // Counts selected top-level items, not the files inside selected folders.
        outputResult["fileCount"] = entryList.Count;
        outputResult["outputLocation"] = AccountPath.ResolvePath(destinationLocation.GetAccount(), destinationEntry, true);
        return outputResult;
    }

    /// <summary>
    /// Decompress archive from remote, Async with progress reporting
    /// </summary>
    public static async Task<JObject> ExtractAsync(string sourcePath, string destinationPath, string password)
    {
        var fileLocation = AccountPath.Parse(sourcePath);
        var fileEntry = await FileEntryOperations.GetEntryAsync(fileLocation, true);
        if (fileEntry.IsDirectory)
            throw new CodedException(StringTable.Lookup(-1905536987), "The file '" + sourcePath + " is a directory.");
        // The extension check ignores case, and an empty extension is shown as "(empty)" in the
        // message.
        if (!".akey".Equals(fileEntry.Extension, StringComparison.OrdinalIgnoreCase))
            throw new CodedException(StringTable.Lookup(-1905547005), $"Unsupported file extension: {fileEntry.Name} with extension {(string.IsNullOrEmpty(fileEntry.Extension) ? "(empty)" : fileEntry.Extension)}. Only .akey archives are supported.");
        var destinationLocation = AccountPath.Parse(destinationPath);
        var destinationEntry = await FileEntryOperations.GetDirectoryEntryAsync(destinationLocation);

        var inputPath = await TransferRegistry.ResolveTransferPath(fileLocation, fileEntry);
        // The output folder sits beside the input file and is named after the archive without its
        // extension, e.g. ".../data.akey" gives ".../data".
        var outputPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(inputPath) ?? string.Empty, System.IO.Path.GetFileNameWithoutExtension(fileEntry.Name));

        using (var decompressor = new FileDecompressor().BuildUp<FileDecompressor>(false))
        {
            try
            {
                // An empty password is passed as null.
                await decompressor.ExtractAsync(inputPath, outputPath, string.IsNullOrEmpty(password) ? null : password);
            }
            catch (Exception ex)
            {
                var msg = ex.Message ?? string.Empty;
                // Any exception message mentioning "password", in any case, maps to the password
                // error code. Other failures get the general decompression code with the original
                // message appended.
                if (msg.IndexOf("Wrong password", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    msg.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
                    throw new CodedException(StringTable.Lookup(-1905546327), StringTable.Lookup(-1905546431));
                throw new CodedException(StringTable.Lookup(-1905546444), StringTable.Lookup(-1905548085) + msg);
            }
        }

        // Extraction must have created the folder computed above, otherwise there is nothing to
        // transfer.
        if (!System.IO.Directory.Exists(outputPath))
            throw new CodedException(StringTable.Lookup(-1905546444), "Decompression did not produce an output folder.");

        // Resolve the decompressed folder through the virtual file system so the transfer pipeline gets a valid entry.
        var connectionManager = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
        // The local path is converted first, e.g. "C:\tmp\data" becomes "/C:/tmp/data".
        var decompressedEntry = connectionManager.GetItemByPath(ToUnixPath(outputPath), true);
        if (decompressedEntry == null)
            throw new CodedException(StringTable.Lookup(-1905548140), "Unable to resolve the decompressed output folder.");

        // Counts every file in all subfolders of the extracted folder, taken before the transfer
        // starts.
        var totalFiles = System.IO.Directory.GetFiles(outputPath, "*.*", System.IO.SearchOption.AllDirectories).Length;

        var outputResult = await TransferRegistry.StartFolderTransfer(
            new List<FileEntryBase> { decompressedEntry },
            destinationEntry,
            false,
            StringTable.Lookup(-1905548203) + fileEntry.Name,
            new[] { decompressedEntry.Name },
            null);

        // Here outputFile holds the resolved path of the source archive, not a produced file.
        outputResult["outputFile"] = AccountPath.ResolvePath(fileLocation.GetAccount(), fileEntry, true);
        outputResult["fileCount"] = totalFiles;
        outputResult["outputLocation"] = AccountPath.ResolvePath(destinationLocation.GetAccount(), destinationEntry, true);
        outputResult["mode"] = "(temp local snapshot of remote file)";
        return outputResult;
    }

    /// <summary>
    /// Downloads one file from an absolute http or https URL into a destination folder, using an
    /// entry created through the web file account.
    /// </summary>
    public static async Task<JObject> DownloadFromUrlAsync(string sourceUrl, string destinationPath, string fileName)
    {
        if (string.IsNullOrWhiteSpace(sourceUrl))
            throw new CodedException(StringTable.Lookup(-1905547005), "A source URL is required.");
        // Surrounding whitespace is trimmed before parsing, and the trimmed URL is what gets
        // stored on the entry and in the result.
        sourceUrl = sourceUrl.Trim();
        if (!Uri.TryCreate(sourceUrl, UriKind.Absolute, out var sourceUri) || (sourceUri.Scheme != Uri.UriSchemeHttp && sourceUri.Scheme != Uri.UriSchemeHttps))
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905548026) + sourceUrl + StringTable.Lookup(-1905547971));

        var destinationLocation = AccountPath.Parse(destinationPath);
        var destinationEntry = await FileEntryOperations.GetDirectoryEntryAsync(destinationLocation);
        var webAccount = AccountsProvider.Instance?.WebFileAccount;
        if (webAccount == null)
            throw new CodedException(StringTable.Lookup(-1905548140), "The web file account is not available.");

        if (string.IsNullOrWhiteSpace(fileName))
        {
            var derivedName = sourceUri.Segments.Length > 0 ? Uri.UnescapeDataString(sourceUri.Segments[sourceUri.Segments.Length - 1]).Trim('/') : null;
            fileName = derivedName;
            if (string.IsNullOrWhiteSpace(fileName) || fileName.IndexOf('.') < 0)
                throw new CodedException(StringTable.Lookup(-1905547005), "A destination file name could not be determined from the URL. Pass a 'fileName' argument instead.");
        }

        // The entry is placed at the root path under the chosen name and carries the source URL
        // for the transfer to fetch.
        var sourceEntry = ApiProvider.GetApi(webAccount).CreateFileEntry();
        sourceEntry.Name = fileName;
        sourceEntry.FullName = "/" + fileName;
        sourceEntry.DownloadUrl = sourceUrl;
        sourceEntry.Size = -1;

        var result = await TransferRegistry.StartFolderTransfer(
            new List<FileEntryBase> { sourceEntry },
            destinationEntry,
            false,
            $"Download {fileName}",
            new[] { fileName },
            null);
        result["sourceUrl"] = sourceUrl;
        result["file"] = fileName;
        result["outputLocation"] = AccountPath.ResolvePath(destinationLocation.GetAccount(), destinationEntry, true);
        result["mode"] = "url";
        return result;
    }

    /// <summary>
    /// Accepts one token or an array of tokens, each turned into a path string with ToString. The
    /// result keeps input order, so CompressAsync derives its default name from the first listed
    /// item.
    /// </summary>
    private static async Task<List<KeyValuePair<AccountPath, FileEntryBase>>> ResolveEntriesAsync(JToken items)
    {
        var paths = new List<string>();
        if (items == null)
            throw new CodedException(StringTable.Lookup(-1905547005), "A non-empty item list is required.");
        if (items.Type == JTokenType.Array)
            paths.AddRange(((IEnumerable<JToken>)items).Select(t => t.ToString()));
        else
            paths.Add(items.ToString());
        // An empty JSON array reaches this check and is rejected.
        if (paths.Count == 0)
            throw new CodedException(StringTable.Lookup(-1905547005), "A non-empty item list is required.");
        var result = new List<KeyValuePair<AccountPath, FileEntryBase>>();
        foreach (var path in paths)
        {
            var loc = AccountPath.Parse(path);
            var entry = await FileEntryOperations.GetEntryAsync(loc, true);
            result.Add(new KeyValuePair<AccountPath, FileEntryBase>(loc, entry));
        }
        // Duplicate parent paths collapse through Distinct, so any count above one means the items
        // come from different folders.
        var parents = result.Select(pair => CommonHelper.GetParent(pair.Value.FullName)).Distinct().Count();
        if (parents > 1)
            throw new CodedException(StringTable.Lookup(-1905547005), "All selected items must have the same parent folder.");
        return result;
    }

    /// <summary>
    /// Avoids a double slash at the root: ("/", "a.akey") gives "/a.akey", and ("/docs", "a.akey")
    /// gives "/docs/a.akey".
    /// </summary>
    private static string CombinePath(string parentPath, string name)
    {
        if (parentPath != "/")
            return parentPath + "/" + name;
        return "/" + name;
    }

    private static string ToUnixPath(string path)
    {
        // Backslashes become slashes and a leading slash is added when missing, so a relative
        // "tmp\x" becomes "/tmp/x".
        var unixPath = path.Replace('\\', '/');
        if (!unixPath.StartsWith("/"))
            return "/" + unixPath;
        return unixPath;
    }

    private sealed partial class ArchiveOptions
    {
        /// <summary>
        /// Set from the caller's archiveName and then normalized in CompressAsync so it always ends
        /// in ".akey".
        /// </summary>
        public string ArchiveName;
        public CompressionSettings CompressionOptions;
    }
}
