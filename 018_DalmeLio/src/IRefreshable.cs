/// <summary>
/// Contract for types that can be asked to refresh themselves.
/// </summary>
internal interface IRefreshable
{
	void Refresh();
}
