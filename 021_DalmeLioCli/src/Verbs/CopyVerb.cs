/*
 * Implements the copy (cp) and move (mv) verbs, which parse two storage URLs and pass them, with
 * the recursive flag and a transfer type, to one shared routine. That routine resolves and
 * validates both entries and runs a single-item transfer with progress output and Ctrl-C
 * cancellation. It then maps the result to an exit code: 2 for bad arguments, 5 for an errored
 * transfer or any failed file, 6 for cancellation, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommandLine;
using DalmeLio.Cli.Misc;
using DalmeLio.Transfers.Enums;

namespace DalmeLio.Cli.Verbs
{
    [Verb("copy", false, new[] { "cp" }, HelpText = "Copy a file or folder between any storages.")]
    public class CopyVerb : IVerb
    {
        [Value(0, Required = true, HelpText = "Source URL.", MetaName = "src")]
        public string Source { get; set; }

        [Value(1, Required = true, HelpText = "Destination folder URL.", MetaName = "dst")]
        public string Destination { get; set; }

        [Option('r', "recursive", HelpText = "Allow copying directories.")]
        public bool Recursive { get; set; }

        public async Task<int> Execute()
        {
            var src = StorageUrl.Parse(Source);
            var dst = StorageUrl.Parse(Destination);
            return await TransferVerbCore.Run(src, dst, Recursive, TransferType.Copy);
        }
    }

    [Verb("move", false, new[] { "mv" }, HelpText = "Move a file or folder between any storages.")]
    public class MoveVerb : IVerb
    {
        [Value(0, Required = true, HelpText = "Source URL.", MetaName = "src")]
        public string Source { get; set; }

        [Value(1, Required = true, HelpText = "Destination folder URL.", MetaName = "dst")]
        public string Destination { get; set; }

        [Option('r', "recursive", HelpText = "Allow moving directories.")]
        public bool Recursive { get; set; }

        public async Task<int> Execute()
        {
            var src = StorageUrl.Parse(Source);
            var dst = StorageUrl.Parse(Destination);
            return await TransferVerbCore.Run(src, dst, Recursive, TransferType.Move);
        }
    }

    /// <summary>Shared driver — CopyVerb and MoveVerb differ only in the TransferType.</summary>
    internal static class TransferVerbCore
    {
        public static async Task<int> Run(StorageUrl srcUrl, StorageUrl dstUrl,
                                          bool recursive, TransferType type)
        {
            // Both ends must already exist; the destination is the folder the source lands in, not
            // a target name.
            var src  = await PathResolver.Resolve(srcUrl, requireExists: true);
            var dstE = await PathResolver.Resolve(dstUrl, requireExists: true);
            if (!dstE.IsDirectory)
                throw new CliException(2, $"destination is not a folder: {dstUrl}");
            // A directory source needs -r; the message takes its verb from the transfer type, e.g.
            // "pass -r to move recursively" for Move.
            if (src.IsDirectory && !recursive)
                throw new CliException(2, $"source is a directory; pass -r to {(type == TransferType.Copy ? "copy" : "move")} recursively");

            var transfer = new DalmeLio.Transfers.Transfers.Transfer(
                fromFiles: new List<DalmeLio.Core.Models.FileEntryBase> { src },
                directory: dstE,
                type: type);

            var progress = new ProgressReporter(transfer);
            try
            {
                // The Ctrl-C registration calls transfer.Stop and is disposed as soon as Start
                // returns, so a later Ctrl-C no longer reaches this transfer.
                using (CliCancellation.Register(transfer.Stop))
                {
                    await transfer.Start();
                }
            }
            finally
            {
                // Progress output is completed and disposed even if Start throws, before the
                // exception propagates to Main.
                progress.Complete();
                progress.Dispose();
            }

            // State is checked before the counts: an errored run returns 5 with the transfer's
            // message, and a cancelled one returns 6.
            if (transfer.State == DalmeLio.Transfers.Transfers.TransferState.FinishedWithError)
            {
                CliOutput.Error(transfer.TransferException?.Message ?? "transfer failed");
                return 5;
            }
            if (transfer.State == DalmeLio.Transfers.Transfers.TransferState.Cancelled)
            {
                CliOutput.Error("transfer cancelled or out of space");
                return 6;
            }

            if (CliOutput.Json)
            {
                CliOutput.WriteJson(new CliTransferResultJson
                {
                    Uploaded = transfer.UploadedFilesCount,
                    Failed   = transfer.FailedFilesCount,
                    Bytes    = transfer.TransferredBytes
                });
            }
            else
            {
                var summary = $"Done. {transfer.UploadedFilesCount} file(s), {transfer.FailedFilesCount} failed, " +
                              $"{Format.Size(transfer.TransferredBytes)}.";
                // When any file failed, the summary is printed as a plain line rather than as a
                // success message.
                if (transfer.FailedFilesCount > 0) CliOutput.WriteLine(summary);
                else CliOutput.Success(summary);
            }
            // A run that finished but had failed files still exits with 5, e.g. 3 uploaded and 1
            // failed gives 5, while 0 failed gives 0.
            return transfer.FailedFilesCount > 0 ? 5 : 0;
        }
    }
}
