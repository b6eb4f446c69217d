/// <summary>
/// Exposes one Release method for an owner to call when finished.
/// </summary>
internal interface IReleasable
{
    void Release();
}
