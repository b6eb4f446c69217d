/// <summary>
/// A browser item that refuses every structural action: creating subfolders, deletion, uploads,
/// transfers in or out, and link sharing.
/// </summary>
public sealed class ReadOnlyBrowserItemViewModel : BrowserItemViewModel
{
    public override bool CanCreateSubFolder => false;

    public override bool CanBeDeleted => false;

    public override bool CanUploadFileInto => false;

    public override bool CanTransferInto => false;

    public override bool CanBeTransferred => false;

    public override bool CanBeSharedAsLink => false;
}
