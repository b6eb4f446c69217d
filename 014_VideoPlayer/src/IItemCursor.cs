/// <summary>
/// Forward cursor: MoveNext advances, GetCurrent reads, Rewind starts again.
/// </summary>
internal interface IItemCursor
{
    bool MoveNext();

    object GetCurrent();

    void Rewind();
}
