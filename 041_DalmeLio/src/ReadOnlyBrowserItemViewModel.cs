/*
 * Browser item whose overrides all return false, blocking subfolder creation, deletion, upload,
 * transfer in or out, and link sharing.
 */
using DalmeLio.Browser.Item;

public sealed class ReadOnlyBrowserItemViewModel : BrowserItemViewModel
{
    public ReadOnlyBrowserItemViewModel()
    {
    }

    public override bool CanCreateSubFolder => false;

    public override bool CanBeDeleted => false;

    public override bool CanUploadFileInto => false;

    public override bool CanTransferInto => false;

    public override bool CanBeTransferred => false;

    public override bool CanBeSharedAsLink => false;
}
