/// <summary>
/// Declares a single Reset operation for objects that can be reset.
/// </summary>
internal interface IRefreshable
{
	void Reset();
}
