using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.Transfers;
using Newtonsoft.Json.Linq;

internal static partial class TransferRegistry
{
  /// <summary>
  /// Starts copying the entries into the folder through the program's transfer service and registers the run,
  /// so its status can be read and it can be cancelled by id. The sizes of what the folder already holds are
  /// taken first, so a failed run can tell which of the named results changed. Returns the run's status (with
  /// its id) right after the start.
  /// </summary>
  public static async Task<JObject> StartFolderTransfer(
    List<FileEntryBase> entries,
    FileEntryBase folder,
    bool isUpload,
    string destination,
    string[] names,
    Action<Transfer> configureTransfer)
  {
    Dictionary<string, long> sizes = await GetChildSizesAsync(folder);
    TransferEntry entry = CreateEntry(destination, isUpload ? 1 : 0, folder, names, entries);
    entry.SetExistingSizes(sizes);

    ITransferService transferService = ContainerService.GetContainer().Resolve<ITransferService>();
    Task<TransferState> run = transferService.StartNew(entries, folder, false, null, false, transfer =>
    {
      configureTransfer?.Invoke(transfer);
      entry.SetTransfer(transfer);
    });

    _ = run.ContinueWith(task =>
    {
      if (task.IsFaulted)
        entry.SetError(task.Exception?.GetBaseException());
      else if (task.IsCanceled)
        entry.SetState(TransferState.Cancelled);
      else
        entry.SetState(task.Result);
    }, TaskScheduler.Default);

    WatchForStall(entry);
    return await entry.GetStatusAsync(false);
  }

  /// <summary>
  /// A local path with the entry's content: a file of the local account is used where it is; any other entry is
  /// downloaded into a new folder under the program's temp folder first (waiting for the download to end).
  /// </summary>
  public static async Task<string> ResolveTransferPath(AccountPath location, FileEntryBase entry)
  {
    if (location.IsLocalAccount())
    {
      string localPath = NormalizeRelativePath(entry.FullName);
      if (File.Exists(localPath) || Directory.Exists(localPath))
        return localPath;
    }

    string targetPath = Path.Combine(AppInfoProvider.Instance.TempDir, Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(targetPath);

    // FileEntryBase.FullName form of a local path: forward slashes after a leading one ("C:\a" is "/C:/a").
    string targetFullName = "/" + targetPath.Replace('\\', '/').TrimStart('/');
    FileEntryBase targetFolder = await AccountsProvider.Instance.LocalAccount.GetApi().ResolvePath(targetFullName);

    ITransferService transferService = ContainerService.GetContainer().Resolve<ITransferService>();
    TransferState state = await transferService.StartNew(new List<FileEntryBase> { entry }, targetFolder);
    if (state != TransferState.Completed)
      throw new IOException("Downloading " + entry.Name + " ended as " + state);

    return Path.Combine(targetPath, entry.Name);
  }
}
