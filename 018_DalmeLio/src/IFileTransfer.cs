using System.Threading.Tasks;

/// <summary>
/// Runs a transfer for the given notification asynchronously.
/// </summary>
internal interface IFileTransfer
{
	Task TransferAsync(Notification notification);
}
