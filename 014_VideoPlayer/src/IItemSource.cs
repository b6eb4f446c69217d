/// <summary>
/// Hands out an IItemCursor for walking this source's items.
/// </summary>
internal interface IItemSource
{
    IItemCursor GetCursor();
}
